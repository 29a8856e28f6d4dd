/*
 * Holds the player's soft and hard currency objects and, on construction, copies the conversion
 * rate and the starting amounts out of a new Numeric instance.
 */
using UnityEngine;

public class Bank
{
	public Currency SoftCurrency { get; private set; }
	public Currency HardCurrency { get; private set; }

    /// <summary>
    /// This is static, so each new Bank overwrites the one rate that every instance shares.
    /// </summary>
    static double HardCurrencyToSoftCurrencyRate { get; set; }

    public int InitialHardCurrency { get; private set; }
    public int InitialSoftCurrency { get; private set; }

    public Bank()
    {
        var numeric = new Numeric();

        SoftCurrency = new SoftCurrency();
        HardCurrency = new HardCurrency();
        HardCurrencyToSoftCurrencyRate = numeric.HardCurrencyToSoftCurrencyRate;
        InitialHardCurrency = numeric.InitialHardCurrency;
        InitialSoftCurrency = numeric.InitialSoftCurrency;
    }
}
