/*
 * Saves and loads game state on the match3 server through BackendServices. Commit serializes the
 * saveables to JSON, puts a version line in front, scrambles the text and PUTs it. Load GETs the
 * same path, unscrambles the text, checks the version line and passes the parsed dictionary to
 * LoadSaveablesFromDictionary. A flag drops Commit calls made while one is still in flight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

namespace Saving
{
	public class WebSave : Save
	{
		private const int MODULUS_VALUE = 23;
		private const int SAVE_VERSION = 1;
		
		private SimpleScrambler _simpleScrambler;

		private bool _commitInProgress = false;

		public WebSave()
		{
			_simpleScrambler = new SimpleScrambler(MODULUS_VALUE);
		}
		
		public override void Commit()
		{
			// A commit made while another is in flight is dropped, not queued; both the success
			// and failure callbacks clear the flag.
			if(_commitInProgress)
			{
				return;
			}
			_commitInProgress = true;
			
			ServiceRequest facebookPOSTRequest = new ServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.FacebookSave), HttpMethod.PUT, true, ServicesConfig.ApplicationName);

			string jsonData = this.GetJsonFromSaveables();
			string saveVersion = SAVE_VERSION.ToString();

			// The payload is the version on its first line and the JSON after it, e.g. "1" then a
			// newline then the JSON object.
			StringWriter writer = new StringWriter();
			writer.WriteLine(saveVersion);
			writer.Write(jsonData);
			string scrambledData = _simpleScrambler.Scramble(writer.ToString());
			
			facebookPOSTRequest.SerializableDataObject = scrambledData;
			facebookPOSTRequest.ContentType = "application/json";
			facebookPOSTRequest.SuccessCallback = (object response) => { OnCommitSuccess(); };
			facebookPOSTRequest.FailureCallback = (error, response) => { OnCommitFail(error); };
			SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(facebookPOSTRequest);

		}
		
		private void OnCommitSuccess()
		{
			_commitInProgress = false;
		}
		
		private void OnCommitFail(ServiceReturnError returnError)
		{
			_commitInProgress = false;
			Debug.LogError("Error posting save to Facebook " + returnError);
		}
		
		public override void Load(Action callback)
		{
			ServiceRequest facebookGETRequest = new ServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.FacebookSave), HttpMethod.GET, true, ServicesConfig.ApplicationName);
			facebookGETRequest.SuccessCallback = (object response) => { this.OnSuccessfullyReceivedSave(response, callback); };
			facebookGETRequest.FailureCallback = (error, response) => { this.OnFailedReceivedSave(error, callback); };
			SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(facebookGETRequest);
		}
		
		private void OnSuccessfullyReceivedSave(object data, Action callback)
		{
			// A null or empty response skips loading, but the callback still runs.
			if(data != null)
			{
				string receivedString = (string)data;
				if(receivedString != string.Empty)
				{
					string decyrptString = _simpleScrambler.Unscramble(receivedString);
					StringReader saveStateReader = new StringReader(decyrptString);

					string saveVersionString = saveStateReader.ReadLine();
					string jsonWithWhitespace = saveStateReader.ReadToEnd();

					// A non-numeric first line makes int.Parse throw, and a different version
					// throws before any saveable is changed; in both cases the callback is not
					// reached.
					int saveVersion = int.Parse(saveVersionString);
					if(saveVersion != SAVE_VERSION)
					{
						throw new InvalidOperationException("Encountered unrecognised save version");
					}

					var deserializedJSON = Json.Deserialize(jsonWithWhitespace);

					Dictionary<string, object> gameSaveableData = (Dictionary<string, object>)deserializedJSON;

					LoadSaveablesFromDictionary(gameSaveableData);
				}
			}
			callback();
		}
		
		private void OnFailedReceivedSave(ServiceReturnError returnError, Action callback)
		{
			// Failure is logged and the callback still runs, so the caller continues with whatever
			// state it already has.
			Debug.LogError("Failed to get save from backend "+returnError);
			callback();
		}
		
		public override void Delete()
		{
			// Clears progress on the server side; the no-op callback means completion is not
			// awaited.
			Cheats.ResetServerProgress(()=>{});
		}
	}
}
