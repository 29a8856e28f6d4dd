/*
 * Sends each purchase receipt to the game server for validation, one at a time. The queue is
 * persisted as files, so unsent receipts survive restarts. ValidateReceipt writes the receipt's
 * JSON to a file named by transaction ID and queues that ID, and the constructor re-queues any
 * files already on disk. Pump, called by IAPManager's Update, starts a request for the head of the
 * queue when none is in flight and the wait has passed. A definitive result dequeues and deletes
 * the head and reports to IAPManager; a transient failure leaves it queued and backs off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SchizoWeb;
using MiniJSON;

public class IAPReceiptValidation
{
	public abstract class IAPReceipt
	{
		public string TransactionID { get; protected set; }

		protected IAPReceipt()
		{
		}

		/// <summary>
		/// The base returns null, which makes ValidateReceipt skip the receipt; subclasses supply
		/// the fields to post.
		/// </summary>
		public virtual Dictionary<string, string> GetDataToSend()
		{
			return null;
		}
	}

	public class IAPReceipt_android : IAPReceipt
	{
		private GooglePurchase _googlePurchase;

		public IAPReceipt_android( GooglePurchase googlePurchase )
		{
			_googlePurchase = googlePurchase;
			TransactionID = _googlePurchase.orderId;
		}

		public override Dictionary<string, string> GetDataToSend()
		{
			var dataToSend = new Dictionary<string, string>()
			{
				{ "orderId", _googlePurchase.orderId },
				{ "packageName", _googlePurchase.packageName },
				{ "productId", _googlePurchase.productId },
				{ "developerPayload", _googlePurchase.developerPayload },
				{ "purchaseToken", _googlePurchase.purchaseToken },
			};

			return dataToSend;
		}
	}

	// constants
	private const float MIN_TIME_TO_WAIT_BEFORE_ATTEMPTING_TO_SEND_AGAIN_AFTER_FAILURE = 10;
	private const float MAX_TIME_TO_WAIT_BEFORE_ATTEMPTING_TO_SEND_AGAIN_AFTER_FAILURE = 60;
	private const float REPEATED_FAILURE_FACTOR = 1.5f;
	private const float DELAY_BETWEEN_SUCCESSFUL_EVENTS = 0.2f;

	// member fields
	private bool _validatingReceipt = false;
	/// <summary>
	/// Time.realtimeSinceStartup value before which Pump will not start a request.
	/// </summary>
	private float _timeOfNextAttempt = 0;
	private Queue<string> _receiptsToValidate = new Queue<string>();
	/// <summary>
	/// Current back-off after a transient failure: it starts at 10 seconds, grows by a factor of
	/// 1.5 per failure, is capped at 60, and resets on any definitive result.
	/// </summary>
	private float _timeToWaitBeforeAttemptingToSendAgain = MIN_TIME_TO_WAIT_BEFORE_ATTEMPTING_TO_SEND_AGAIN_AFTER_FAILURE;

	// constructor

	public IAPReceiptValidation()
	{
		_timeToWaitBeforeAttemptingToSendAgain = MIN_TIME_TO_WAIT_BEFORE_ATTEMPTING_TO_SEND_AGAIN_AFTER_FAILURE;
		LoadQueue();
	}

	private string ReceiptDirectory
	{
		get { return UnityEngine.Application.persistentDataPath + "/receipts/"; }
	}

	private void LoadQueue()
	{
		if (!FileSystemUtils.DirectoryExists(ReceiptDirectory))
		{
			FileSystemUtils.CreateDirectory(ReceiptDirectory);
		}

		string[] files = FileSystemUtils.GetFiles( ReceiptDirectory );
		
		foreach (var filepath in files)
		{
			// Only the file name, which is the transaction ID, is queued; Pump rebuilds the full
			// path.
			string filename = filepath.Substring( ReceiptDirectory.Length );
			_receiptsToValidate.Enqueue( filename );
		}
	}
	
	private void ValidateReceipt( IAPReceipt iapReceipt )
	{
		var dictionaryOfDataToBeSent = iapReceipt.GetDataToSend();

		if (dictionaryOfDataToBeSent == null)
		{
			return;
		}

		Enqueue( iapReceipt.TransactionID, dictionaryOfDataToBeSent );
	}

	public void ValidateReceipt( GooglePurchase transaction )
	{
		ValidateReceipt( new IAPReceipt_android( transaction ) );
	}

	private void Enqueue( string transactionID, Dictionary<string, string> data )
	{
		// The file is written before the ID is queued, so it exists by the time Pump can pick up
		// the ID.
		string uniqueFilepath = ReceiptDirectory + transactionID;
		string serializedData = Json.Serialize( data );
		FileSystemUtils.WriteAllText( uniqueFilepath, serializedData );

		_receiptsToValidate.Enqueue( transactionID );
	}

	public void Pump()
	{
		if (_validatingReceipt)
		{
			// already in the process of trying to validate a receipt
			return;
		}

		if (Time.realtimeSinceStartup < _timeOfNextAttempt)
		{
			return;
		}

		if (_receiptsToValidate.Count == 0)
		{
			return;
		}

		// Peek, not Dequeue: the ID stays at the head until a definitive result, so a retry
		// resends the same receipt.
		string filepath = ReceiptDirectory + _receiptsToValidate.Peek();

		AttemptToValidateReceipt( filepath );
	}

	private void AttemptToValidateReceipt( string fileName )
	{
		// Set before the request so that Pump sends nothing else until a callback clears it.
		_validatingReceipt = true;

		string serializedData = FileSystemUtils.ReadAllText( fileName );

		object deserializedData = Json.Deserialize( serializedData );

		var jsonRequest = new JsonServiceRequest( SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), BackendRequestUtil.BuildRequestString( BackendRequestUtil.RequestType.ReceiptValidation ), HttpMethod.POST, false, ServicesConfig.ApplicationName );
		jsonRequest.ContentType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.receipt.validation.android.v1");
		jsonRequest.SuccessCallback = new Action<object>( SuccessCallback );
		jsonRequest.FailureCallback = new Action<ServiceReturnError, Response>( FailureCallback );
		jsonRequest.SerializableDataObject = deserializedData;
		jsonRequest.RequiresLogin = false;

		SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest( jsonRequest );
	}

	private void SuccessCallback( object obj )
	{
		ReceiptValidated( isValid: true );
	}

	private void FailureCallback( ServiceReturnError error, Response response )
	{
		// The receipt is invalid, remove it from the outgoing queue
		if (error == ServiceReturnError.InvalidReceipt || error == ServiceReturnError.Unauthorized)
		{
			ReceiptValidated( isValid: false );
			return;
		}

		_validatingReceipt = false;

		// Example: after repeated failures the waits are 10, 15, 22.5, 33.75 and 50.625 seconds,
		// then 60 from there on, since 75.9 is clamped to 60.
		_timeOfNextAttempt = Time.realtimeSinceStartup + _timeToWaitBeforeAttemptingToSendAgain;

		_timeToWaitBeforeAttemptingToSendAgain *= REPEATED_FAILURE_FACTOR;
		_timeToWaitBeforeAttemptingToSendAgain = Mathf.Clamp( _timeToWaitBeforeAttemptingToSendAgain, 0, MAX_TIME_TO_WAIT_BEFORE_ATTEMPTING_TO_SEND_AGAIN_AFTER_FAILURE );
	}

	private void ReceiptValidated( bool isValid )
	{
		// Dequeues the head, which is the receipt just sent, because only one request is in flight
		// at a time.
		string transactionID = _receiptsToValidate.Dequeue();

		string filepath = ReceiptDirectory + transactionID;
		FileSystemUtils.DeleteFile( filepath );

		_validatingReceipt = false;

		// Leaves a short 0.2 second gap before the next queued receipt, and the failure back-off
		// starts over at 10 seconds.
		_timeOfNextAttempt = Time.realtimeSinceStartup + DELAY_BETWEEN_SUCCESSFUL_EVENTS;
		_timeToWaitBeforeAttemptingToSendAgain = MIN_TIME_TO_WAIT_BEFORE_ATTEMPTING_TO_SEND_AGAIN_AFTER_FAILURE;

		if (isValid == true)
		{
			ReceiptIsValid( transactionID );
		}
		else
		{
			ReceiptIsInvalid( transactionID );
		}
	}

	private void ReceiptIsValid( string transactionID )
	{
		SingletonBehaviour<IAPManager>.Instance.PurchaseValidated( transactionID );
	}

	private void ReceiptIsInvalid( string transactionID )
	{
		SingletonBehaviour<IAPManager>.Instance.PurchaseInvalidated( transactionID );
	}
}
