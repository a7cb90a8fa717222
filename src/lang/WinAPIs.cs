/*
 * Declares two plain structs: LASTINPUTINFO, whose two fields are marshalled as unsigned 32-bit
 * values, and Rect, holding four integer edge coordinates.
 */
using System;

namespace MidaLia.lang
{
    public struct LASTINPUTINFO
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public Int32 cbSize;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public UInt32 dwTime;
    }
    public struct Rect
    {
        public int Left; //最左坐标
        public int Top; //最上坐标
        public int Right; //最右坐标
        public int Bottom; //最下坐标
    }
}
