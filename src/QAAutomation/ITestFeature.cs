using System.Collections;

namespace QAAutomation
{
    /// <summary>
    /// A feature the automated test runners add to their object and run: RunTests is started as a
    /// coroutine, and Finished turns true once all of its tests have run.
    /// </summary>
    public interface ITestFeature
    {
        bool Finished { get; }

        IEnumerator RunTests();

        string name { get; }
    }
}
