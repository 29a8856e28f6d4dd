/*
 * A feature runner whose only feature is BuyDiamonds, run as test index 0.
 */
using UnityEngine;
using System.Collections.Generic;
using QAAutomation.Features;

public class DisabledSmokeTestRunner : AbstractFeatureTestRunner
{

    public DisabledSmokeTestRunner()
    {
        features = new List<System.Type>()
        {
            typeof(BuyDiamonds)
        };
    }
}
