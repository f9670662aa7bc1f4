/*
 * Point held as two signed 32-bit coordinates, x then y.
 */
using System;

public struct POINTL
{
    public Int32 x;
    public Int32 y;
}
