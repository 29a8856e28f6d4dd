namespace Recording {
    using System;

    /// <summary>
    /// A boss shield put up with the given number of deflects; recorded without a delay.
    /// </summary>
    [Serializable]
    public class ShieldAction : ActionBase {
        public ShieldAction() {
        }

        public ShieldAction(int shieldDeflects) {
            ShieldDeflects = shieldDeflects;
        }

        public int ShieldDeflects { get; set; }

        public override ActionBase Clone() {
            ShieldAction clone = CopyBaseTo(new ShieldAction());
            clone.ShieldDeflects = ShieldDeflects;
            return clone;
        }
    }
}
