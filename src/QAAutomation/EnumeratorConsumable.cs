using System.Collections;

namespace QAAutomation
{
    /// <summary>
    /// A coroutine factory queued on the EnumeratorConsumer: called with its parameters when its
    /// turn comes, and the enumerator it returns is run to the end.
    /// </summary>
    public delegate IEnumerator EnumeratorConsumable(params object[] parameters);

    /// <summary>
    /// A condition polled each frame by UI test steps.
    /// </summary>
    public delegate bool condition();
}
