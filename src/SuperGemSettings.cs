/// <summary>
/// Holds how many gems the super gem boost turns into super gems, with the value 2 given in its
/// InspectorValue attribute, and when constructed registers itself with TweakAutoRegister under the
/// "Settings" and "SuperGem" names.
/// </summary>
public class SuperGemSettings
{
   public TweakAutoRegister _tweakAutoRegister;

   [InspectorValue("NumberOfSuperGems",
                   "The number of gems that will be randomly made into super gems", 2)]
   public int NumberOfSuperGems { get; private set; }

   public SuperGemSettings()
   {
      this._tweakAutoRegister = new TweakAutoRegister(this, "Settings", "SuperGem");
   }
}
