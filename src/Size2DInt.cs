/*
 * A serializable pair of whole-number width and height, with a zero size and a text form.
 */
using System;

namespace CommonTypes
{
    [Serializable]
    public struct Size2DInt
    {
        public int width;
        public int height;

        public Size2DInt(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Size2DInt Zero { get { return new Size2DInt(0, 0); } }

        public override string ToString()
        {
            // Width comes first, so a size of 7 by 9 prints as "7x9".
            return width + "x" + height;
        }
    }
}
