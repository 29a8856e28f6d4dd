/*
 * A scene-persistent singleton runs one coroutine loop that executes queued enumerator tasks one
 * at a time. DoAtEnd appends a task. DoNow puts a task at the front and flags an interrupt, so
 * Poll saves the running enumerator on the interrupted stack and resumes it once the new task is
 * done. Each step is checked against an optional wall-clock deadline. Any exception, timeouts
 * included, records the failure, reports it to the test log and restarts the loop with an empty
 * queue. Busy clears only when no task remains to start.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QAAutomation
{
	public class EnumeratorConsumer:DependableSingleton<EnumeratorConsumer>
	{
		IEnumerator current;
		/// <summary>
		/// Each entry pairs a task with its arguments; index 0 runs next.
		/// </summary>
		List<KeyValuePair<EnumeratorConsumable,object[]>> consumables;
		/// <summary>
		/// A stack of paused enumerators; the last one added resumes first.
		/// </summary>
		List<IEnumerator> interupted;
		bool interupt;
		bool busy;
		
		public List<KeyValuePair<EnumeratorConsumable, object[]>> Consumables {
			get {
				return consumables;
			}
		}

		public List<IEnumerator> Interupted {
			get {
				return interupted;
			}
		}

		private EnumeratorConsumer()
		{
			consumables=new List<KeyValuePair<EnumeratorConsumable, object[]>>();
			interupted=new List<IEnumerator>();
		}

		public void Reset()
		{
			current=null;
			interupt=false;
			busy=false;
			consumables.Clear();
			interupted.Clear();
		}
		
		public bool Busy {
			get {
				return busy;
			}
			private set {
				busy = value;
			}
		}
		
		protected override void Awake()
		{
			DontDestroyOnLoad(this.gameObject);
			base.Awake();
			// A coroutine can't start in the constructor (no active object yet), so the loop starts here.
			Run();
			Ready();
		}

        
		/// <summary>
		/// With nothing queued, this clears current and Busy and waits a frame. Otherwise it clears
		/// the previous failure, calls the front task with its parameters and returns Current of
		/// the new enumerator.
		/// </summary>
		object moveToNext()
		{
			if(consumables.Count==0)
			{
				current=null;
				busy=false;
				return new WaitForEndOfFrame();
			}
            
            failureMessage = failureDetails = null;
            
			var kvp=consumables[0];
			consumables.RemoveAt(0);
			current=kvp.Key(kvp.Value);
			return current.Current;
		}
		
		/// <summary>
		/// Advances current by one step. The value that step produces is not passed on; Poll simply
		/// finishes once current has advanced, so run starts a new Poll for every step.
		/// </summary>
		IEnumerator Poll()
		{
			if(interupt)
			{
				interupt=false;
				if(current!=null)
					interupted.Add(current);

				yield return moveToNext();
			}
			
			// When current is null or exhausted, the newest interrupted enumerator resumes before
			// any queued task is taken.
			while(current==null || ! current.MoveNext() )
            {
				var index=interupted.Count;
                
				if(index>0)
				{
					current=interupted[--index];
					interupted.RemoveAt(index);
                    

				}
				else
				{
					yield return moveToNext();
				}
			}
		}

        
		/// <summary>
		/// Always false unless a deadline is set, and compared against DateTime.Now, so it measures
		/// wall time, not game time.
		/// </summary>
		bool timedOut
		{
			get
			{
				if(! timeoutSet)
					return false;
				return timeOut<DateTime.Now;
			}
		}

		
        
		DateTime timeOut;
		bool timeoutSet=false;
		/// <summary>
		/// Replaces any earlier deadline; for example, 120 sets it two minutes from now.
		/// </summary>
		public void SetTimeOut(int secondsUntilTimeOut)
		{
			timeOut=DateTime.Now.AddSeconds(secondsUntilTimeOut);
			timeoutSet=true;

		}
		public void CancelTimeOut()
		{
			timeoutSet=false;
		}

		/// <summary>
		/// Any exception is recorded and the loop restarted before being rethrown.
		/// </summary>
		object currentEntry(IEnumerator p)
		{
			try
			{
				return p.Current;
			}
			catch(Exception e)//ensure queue is accessable after anomolies
			{
                CleanUp(e);
				throw;
			}
		}

        

		bool hasNext(IEnumerator p)
		{
			try
			{
				// The deadline is checked before each step, so an overdue task fails at its next
				// step.
				if(timedOut)
					throw new TimeoutException();

				return p.MoveNext();
			}
			catch(Exception e)//ensure queue is accessable after anomolies
			{
                CleanUp(e);
				throw;
			}
		}

		/// <summary>
		/// Waits one frame first. Each outer pass then takes a fresh Poll and sends a ping to the
		/// debug output server.
		/// </summary>
		IEnumerator run()
		{
			yield return new WaitForEndOfFrame();
			while(true)
			{
				var p=Poll();
				yield return currentEntry(p);
                SingletonBehaviour<DebugOutputServer>.Instance.SendPing();


                while (hasNext(p))
				{
					yield return currentEntry(p);
				}
			}
		}
		
		/// <summary>
		/// Called from Awake and from CleanUp. It clears all state before starting a new loop.
		/// </summary>
		public void Run()
		{
			Reset();
			StartCoroutine(run());
		}


        string failureMessage;
        string failureDetails;
        public string FailureMessage
        {
            get
            {
                return failureMessage;
            }
        }
        public string FailureDetails
        {
            get
            {
                return failureDetails;
            }
        }

        private void CleanUp(Exception e)
        {
            // These values survive the Reset inside Run and are cleared only when the next task
            // starts, so the test runner can still read them after a failure.
            failureMessage = e.Message.ToString();
            failureDetails = e.ToString();
            ///Output the test error string to teamcity.
            AutomationLogger.TestError(failureMessage);
            // The spent deadline is dropped; Run resets the queue and interrupt stack and starts
            // a new loop; the rethrow then ends the old coroutine.
            timeoutSet=false;
            Run();
        }


		
		KeyValuePair<EnumeratorConsumable,object[]> kvp(EnumeratorConsumable consumable,object[] parameters)
		{
			return new KeyValuePair<EnumeratorConsumable, object[]>(consumable, parameters);
		}
		
		/// <summary>
		/// Parameters may be null and are passed to the task as given. The returned
		/// WaitForEndOfFrame lets the caller yield it.
		/// </summary>
		public object DoAtEnd(EnumeratorConsumable consumable,object[] parameters=null)
		{
			consumables.Add(kvp(consumable, parameters));
			busy=true;
			return new WaitForEndOfFrame();
		}

		public object DoNow(EnumeratorConsumable consumable,params object[] parameters)
		{
			// Only one interrupt may be pending while work is already paused. Poll clears the flag
			// when it acts on it.
			if(interupt && interupted.Count>0)
				throw new AlreadyInterupted(consumable, parameters, interupted);
			
			interupt=true;
			consumables.Insert(0,kvp(consumable, parameters));
			busy=true;
			return new WaitForEndOfFrame();
		}

		/// <summary>
		/// Runs the consumable now and sets a time out.
		/// </summary>
		/// <param name="timeoutSeconds">Timeout seconds.</param>
		/// <param name="consumable">Consumable.</param>
		/// <param name="parameters">Parameters.</param>
		public object DoNow(int timeoutSeconds,EnumeratorConsumable consumable,object[] parameters=null)
		{
			// The deadline is set after queuing, so it covers the interrupting task and whatever
			// runs after it.
			var result=DoNow(consumable, parameters);
			SetTimeOut(timeoutSeconds);
			return result;
		}
		
	}
}
