/*
 * Thrown by EnumeratorConsumer.DoNow when a new interrupt arrives while one is still pending; its
 * message is built from the consumable's method, the parameters and the interrupted list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QAAutomation
{
    public class AlreadyInterupted : InvalidOperationException
    {
        public AlreadyInterupted(EnumeratorConsumable consumable, object[] parameters, List<IEnumerator> interupted)
            : base(string.Format("{0} given {1} with {2}", consumable.Method, parameters.ToString(), interupted.ToString()))
        {
        }
    }
}
