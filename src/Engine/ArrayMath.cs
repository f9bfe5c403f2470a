/*
 * Static helpers for double arrays: element-wise arithmetic against a scalar, min and max, fills,
 * exact comparison, and conversions between linear values and decibels. The arithmetic and
 * conversion methods build and return a new array and leave their input unchanged. The Fill
 * overloads write straight into the array they are given. Every member is static, so the public
 * constructor is never needed to call them.
 */
using System;

namespace SolleTix.Engine
{
    public sealed class ArrayMath
    {
        public ArrayMath()
        {
        }

        /// <summary>
        /// needs at least one element, because an empty array throws IndexOutOfRangeException when
        /// index 0 is read. Math.Max returns NaN if either argument is NaN, so a single NaN element
        /// makes the whole result NaN.
        /// </summary>
        public static double Max(double[] dataArray)
        {
            double max = 0;
            if (dataArray.Length == 1)
                return dataArray[0];

            max = dataArray[0];
            for (int i = 1; i < dataArray.Length; i++)
            {
                max = Math.Max(max, dataArray[i]);
            }
            return max;
        }

        /// <summary>
        /// same rules as Max: an empty array throws at index 0, and one NaN element makes the
        /// result NaN.
        /// </summary>
        public static double Min(double[] dataArray)
        {
            double min = 0;
            if (dataArray.Length == 1)
                return dataArray[0];

            min = dataArray[0];
            for (int i = 1; i < dataArray.Length; i++)
            {
                min = Math.Min(min, dataArray[i]);
            }
            return min;
        }

        /// <summary>
        /// divides each element by val; a val of 0 gives ±Infinity, or NaN for 0/0, following IEEE
        /// double rules rather than throwing.
        /// </summary>
        public static double[] Devide(double[] dataArray, double val)
        {
            double[] retVal = new double[dataArray.Length];
            for (int index = 0; index < dataArray.Length; index++)
            {
                retVal[index] = dataArray[index] / val;
            }
            return retVal;
        }

        public static double[] Multiply(double[] dataArray, double val)
        {
            double[] retVal = new double[dataArray.Length];
            for (int index = 0; index < dataArray.Length; index++)
            {
                retVal[index] = dataArray[index] * val;
            }
            return retVal;
        }

        /// <summary>
        /// returns only the window of length elements that begins at start, re-indexed from 0, so
        /// the caller must copy it back to start itself. For example, start 2 and length 3 read
        /// indexes 2 to 4 into a 3-element result. A window that runs past the array end throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static double[] Multiply(double[] dataArray, int start, int length, double val)
        {
            double[] retVal = new double[length];
            int end = (start + length);
            int index = 0;
            for (int i = start; i < end; i++)
            {
                retVal[index] = dataArray[i] * val;
                index++;
            }
            return retVal;
        }

        public static double[] Add(double[] dataArray, double val)
        {
            double[] retVal = new double[dataArray.Length];
            for (int index = 0; index < dataArray.Length; index++)
            {
                retVal[index] = dataArray[index] + val;
            }
            return retVal;

        }

        public static double[] Substract(double[] dataArray, double val)
        {
            double[] retVal = new double[dataArray.Length];
            for (int index = 0; index < dataArray.Length; index++)
            {
                retVal[index] = dataArray[index] - val;
            }
            return retVal;

        }

        /// <summary>
        /// overwrites the elements of the passed array in place; no new array is created.
        /// </summary>
        public static void Fill(ref double[] dataArray, double val)
        {
            for (int index = 0; index < dataArray.Length; index++)
            {
                dataArray[index] = val;
            }
        }

        public static void Fill(ref byte[] dataArray, byte val)
        {
            for (int index = 0; index < dataArray.Length; index++)
            {
                dataArray[index] = val;
            }
        }

        /// <summary>
        /// writes indexes start through start+length-1; a length of 0 changes nothing.
        /// </summary>
        public static void Fill(ref double[] dataArray, int start, int length, double val)
        {
            int end = (start + length);
            for (int i = start; i < end; i++)
            {
                dataArray[i] = val;
            }
        }

        public static void Fill(ref byte[] dataArray, int start, int length, byte val)
        {
            int end = start + length;
            for (int i = start; i < end; i++)
            {
                dataArray[i] = val;
            }
        }

        /// <summary>
        /// lengths are checked first, then elements are compared with exact ==, so an element that
        /// is NaN never matches, even against NaN.
        /// </summary>
        public static bool IsEqual(double[] dataArray1, double[] dataArray2)
        {
            if (dataArray1.Length != dataArray2.Length)
                return false;

            for (int index = 0; index < dataArray1.Length; index++)
            {
                if (dataArray1[index] != dataArray2[index])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// uses 20·log10 per element, e.g. 10 → 20 and 0.5 → about -6.02; zero gives -Infinity and
        /// a negative value gives NaN.
        /// </summary>
        public static double[] ConvertToDBPower(double[] linearScaleArray)
        {
            double[] retVal = new double[linearScaleArray.Length];
            for (int i = 0; i < linearScaleArray.Length; i++)
            {
                retVal[i] = 20 * Math.Log10(linearScaleArray[i]);
            }
            return retVal;
        }

        /// <summary>
        /// uses 10·log10 per element, e.g. 10 → 10 and 2 → about 3.01.
        /// </summary>
        public static double[] ConvertToDB(double[] linearScaleArray)
        {
            double[] retVal = new double[linearScaleArray.Length];
            for (int i = 0; i < linearScaleArray.Length; i++)
            {
                retVal[i] = 10 * Math.Log10(linearScaleArray[i]);
            }
            return retVal;
        }

        /// <summary>
        /// inverse of ConvertToDBPower, 10^(x/20), e.g. 20 → 10 and -6.02 → about 0.5.
        /// </summary>
        public static double[] ConvertToLinearScaleFromDBPower(double[] dBArray)
        {
            double[] retVal = new double[dBArray.Length];
            for (int i = 0; i < dBArray.Length; i++)
            {
                retVal[i] = Math.Pow(10, dBArray[i] / 20);
            }
            return retVal;
        }

        /// <summary>
        /// inverse of ConvertToDB, 10^(x/10), e.g. -30 → 0.001.
        /// </summary>
        public static double[] ConvertToLinearScaleFromDB(double[] dBArray)
        {
            double[] retVal = new double[dBArray.Length];
            for (int i = 0; i < dBArray.Length; i++)
            {
                retVal[i] = Math.Pow(10, dBArray[i] / 10);
            }
            return retVal;
        }

        /// <summary>
        /// the scalar overloads below use the same formulas as their array counterparts.
        /// </summary>
        public static double ConvertToDBPower(double linearScale)
        {
            return 20 * Math.Log10(linearScale);
        }

        public static double ConvertToDB(double linearScale)
        {
            return 10 * Math.Log10(linearScale);
        }

        public static double ConvertToLinearScaleFromDBPower(double dBValue)
        {
            return Math.Pow(10, dBValue / 20);
        }

        public static double ConvertToLinearScaleFromDB(double dBValue)
        {
            return Math.Pow(10, dBValue / 10);
        }
    }
}
