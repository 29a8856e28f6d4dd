/*
 * A feature runner that runs seven features in list order, using MapLong where the smoke list has
 * Map and adding BuyDiamonds before Inbox.
 */
using UnityEngine;
using System.Collections.Generic;
using QAAutomation.Features;

public class StressTestRunner : AbstractFeatureTestRunner
{

    public StressTestRunner()
    {
        features = new List<System.Type>()
        {
            typeof(Level1),
            typeof(Treehouse),
            typeof(MapLong),
            typeof(RestartLevel),
            typeof(BuyJelly),
            typeof(BuyDiamonds),
            typeof(Inbox)
        };
    }
}
