/*
 * Shuffles an array's elements in place at random, drawing every index from the Random the caller
 * passes in.
 */
using System;

namespace DRARAVAN.Collections
{
    public static class ArrayTools
    {
        /// <summary>
        /// Shuffles the array in place (Fisher-Yates).
        /// </summary>
        public static void Randomize<T>(T[] array, Random rand)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                // j runs from 0 to i inclusive, so an element may stay where it is.
                int j = rand.Next(i + 1);
                T temp = array[i];
                array[i] = array[j];
                array[j] = temp;
            }
        }
    }
}
