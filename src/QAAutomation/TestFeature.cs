/*
 * A base class for a feature's test suite, driven as a coroutine. RunTests opens a suite. Then,
 * for each enabled test, it sets a 120-second deadline, logs the test start, resets the shared
 * EnumeratorConsumer and hands the test over with DoNow, waiting frames until the consumer is no
 * longer busy before closing the test. After five more frames it closes the suite and sets
 * Finished, which AbstractFeatureTestRunner checks every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using QAAutomation.Helpers.FakeInput;

namespace QAAutomation
{
    public abstract class TestFeature : MonoBehaviour, ITestFeature
    {
        /// <summary>
        /// Static, so the setting applies to every feature. When true, each feature starts its own
        /// RunTests in Awake.
        /// </summary>
        static bool shouldStart = false;
        public static bool ShouldStart
        {
            get
            {
                return shouldStart;
            }
            set
            {
                shouldStart = value;
            }
        }

        bool finished = false;
        public bool Finished
        {
            get
            {
                return finished;
            }
        }

        /// <summary>
        /// Loads the consumer singleton on first use if no instance exists.
        /// </summary>
        protected EnumeratorConsumer consumer
        {
            get
            {
                if (EnumeratorConsumer.Instance == null)
                {
                    EnumeratorConsumer.Load();
                }
                return EnumeratorConsumer.Instance;
            }
        }

        protected void Awake()
        {
            DontDestroyOnLoad(this.gameObject);
            FakeInput.UseFakeEvents(false, this.gameObject);
            if (ShouldStart)
                this.StartCoroutine(this.RunTests());
        }

        protected virtual void BeforeAllTests()
        {
            AutomationLogger.TestSuiteStarted(this.GetType().Name);
        }

        protected virtual void AfterAllTests()
        {
            AutomationLogger.TestSuiteFinished();
        }

        int testNum = 0;
        protected virtual void BeforeEachTest(EnumeratorConsumable test)
        {
            // Names take the form Type:index:Method, with the counter kept per instance; the
            // second test, method Open, in feature Map gives "Map:1:Open".
            string testName = string.Format("{0}:{2}:{1}", GetType().Name, test.Method.Name, testNum++);
            AutomationLogger.TestStarted(testName);
            // Called after TestStarted, so queued or paused work from an earlier test is dropped
            // before this one runs.
            consumer.Reset();
        }

        static int testTimoutSeconds = 120;

        protected virtual void AfterEachTest(EnumeratorConsumable test)
        {
            // A failure recorded by the consumer only adds an information line here; the test is
            // still closed with TestFinished.
            if (consumer.FailureMessage != null)
            {
                AutomationLogger.LogAutomationInformation("Log Screenshot");
            }

            AutomationLogger.TestFinished();
        }

        public IEnumerator RunTests()
        {
            yield return new WaitForEndOfFrame();
            BeforeAllTests();
            foreach (var test in EnabledTests)
            {
                consumer.SetTimeOut(testTimoutSeconds);
                BeforeEachTest(test);

                // DoNow sets Busy, so the loop below waits at least until the consumer drains its
                // queue.
                yield return consumer.DoNow(test);

                while (consumer.Busy)
                {
                    yield return new WaitForEndOfFrame();
                }
                consumer.CancelTimeOut();

                AfterEachTest(test);
            }
            //yeild helper continues to produce waitforendofframe for some frames afer being called, so wait for that to finish
            for (int i = 0; i < 5; i++)
                yield return new WaitForEndOfFrame();
            AfterAllTests();
            finished = true;
        }

        public abstract List<EnumeratorConsumable> EnabledTests
        {
            get;
        }

        private IEnumerator _pauseScriptForSeonds(object[] parameters)
        {
            // The parameter must be a boxed double, or the cast throws; for example, 1.5 gives
            // 1500 ms.
            double timeToWait = (double)parameters[0];
            long msToWait = (long)(timeToWait * 1000);
            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (sw.ElapsedMilliseconds < msToWait)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Runs as an interrupt of the current task, which resumes after the wait ends.
        /// </summary>
        protected object PauseScriptForSeconds(double timeToWait)
        {
            return consumer.DoNow(_pauseScriptForSeonds, new object[] { timeToWait });
        }


        /// <summary>
        /// The explicit interface member returns the GameObject's name.
        /// </summary>
        string ITestFeature.name
        {
            get { return base.name; }
        }
    }
}
