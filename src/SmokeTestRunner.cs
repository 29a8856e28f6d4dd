/*
 * A feature runner that runs six features, from Level1 through Inbox, each as one test index in
 * list order.
 */
using UnityEngine;
using System.Collections.Generic;
using QAAutomation.Features;

public class SmokeTestRunner : AbstractFeatureTestRunner
{

    public SmokeTestRunner()
    {
        features = new List<System.Type>()
        {
            typeof(Level1),
            typeof(Treehouse),
            typeof(Map),
            typeof(RestartLevel),
            typeof(BuyJelly),
            typeof(Inbox),
        };
    }
}
