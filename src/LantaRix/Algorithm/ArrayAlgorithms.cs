/*
 * Compares arrays and lists element by element, either whole or as offset windows, rounds float
 * arrays in place, and finds lower bounds in sorted arrays by binary search. The comparison
 * overloads differ only in container and element type. The whole-array forms delegate to the
 * offset-and-count forms, and the byte overloads compare with != instead of Equals. The class has
 * no fields, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LantaRix.Algorithm
{
    public static class ArrayAlgorithms
    {
		#region comparison

		/// <summary>
		/// Passes l2's full length as the count, so the result is true only when both arrays have
		/// the same length and the same elements in the same order.
		/// </summary>
		public static bool IsEqualArray<T>(T[] l1, T[] l2) where T : struct, IEquatable<T>
		{
			return IsEqualArray(l1, l2, 0, l2.Length);
		}

		public static bool IsEqualArray<T>(T[] l1, T[] l2, int offset2, int count) where T : struct, IEquatable<T>
		{
			// The window must match all of l1, so l1 is compared with exactly count elements of l2
			// starting at offset2. For example, l1 = {1,2}, l2 = {0,1,2,3}, offset2 1 and count 2
			// compare 1 with 1 and 2 with 2, and return true.
			if (l1.Length != count) return false;

			for (int i = 0, j = offset2; i < count; i++, j++)
			{
				if (!l1[i].Equals(l2[j])) return false;
			}

			return true;
		}

		/// <summary>
		/// Compares two windows of equal length. A window that runs past either end returns false
		/// instead of throwing, and a count of 0 returns true.
		/// </summary>
		public static bool IsEqualArray<T>(T[] l1, int offset1, T[] l2, int offset2, int count) where T : struct, IEquatable<T>
		{
			if (offset1 + count > l1.Length || offset2 + count > l2.Length) return false;

			for (int i = 0; i < count; i++)
			{
				if (!l1[offset1].Equals(l2[offset2])) return false;
				offset1++;
				offset2++;
			}

			return true;
		}

		/// <summary>
		/// Unlike the other generic overloads, this one has no IEquatable constraint, so Equals
		/// resolves to the object overload and the compared element is boxed on each call.
		/// </summary>
		public static bool IsEqualArray<T>(List<T> l1, List<T> l2) where T : struct
		{
			if (l1.Count != l2.Count) return false;

			for (int i = 0; i < l1.Count; i++)
			{
				if (!l1[i].Equals(l2[i])) return false;
			}

			return true;
		}

		public static bool IsEqualArray<T>(List<T> l1, int offset1, List<T> l2, int offset2, int count) where T : struct, IEquatable<T>
		{
			if (offset1 + count > l1.Count || offset2 + count > l2.Count) return false;

			for (int i = 0; i < count; i++)
			{
				if (!l1[offset1].Equals(l2[offset2])) return false;
				offset1++;
				offset2++;
			}

			return true;
		}

		public static bool IsEqualArray<T>(List<T> l1, int offset1, T[] l2, int offset2, int count) where T : struct, IEquatable<T>
		{
			if (offset1 + count > l1.Count || offset2 + count > l2.Length) return false;

			for (int i = 0; i < count; i++)
			{
				if (!l1[offset1].Equals(l2[offset2])) return false;
				offset1++;
				offset2++;
			}

			return true;
		}

		/// <summary>
		/// Follows the same rule as the array overload: l1's length must equal count, and count
		/// bytes are read through the pointer starting at l2[offset2].
		/// </summary>
		public static unsafe bool IsEqualArray(byte[] l1, byte* l2, int offset2, int count)
		{
			if (l1.Length != count) return false;

			for (int i = 0, j = offset2; i < count; i++, j++)
			{
				if (l1[i] != l2[j]) return false;
			}

			return true;
		}

		public static bool IsEqualArray(byte[] l1, byte[] l2)
		{
			return IsEqualArray(l1, l2, 0, l2.Length);
		}

		public static bool IsEqualArray(byte[] l1, byte[] l2, int offset2, int count)
		{
			if (l1.Length != count) return false;

			for (int i = 0, j = offset2; i < count; i++, j++)
			{
				if (l1[i] != l2[j]) return false;
			}

			return true;
		}

		/// <summary>
		/// Same windowed check as the generic array overload, using the byte != operator; e.g.
		/// offset1 2 with count 3 on a 4-byte l1 returns false at once.
		/// </summary>
		public static bool IsEqualArray(byte[] l1, int offset1, byte[] l2, int offset2, int count)
		{
			if (offset1 + count > l1.Length || offset2 + count > l2.Length) return false;

			for (int i = 0; i < count; i++)
			{
				if (l1[offset1] != l2[offset2]) return false;
				offset1++;
				offset2++;
			}

			return true;
		}

		public static bool IsEqualArray(List<byte> l1, List<byte> l2)
		{
			if (l1.Count != l2.Count) return false;

			for (int i = 0; i < l1.Count; i++)
			{
				if (l1[i] != l2[i]) return false;
			}

			return true;
		}

		public static bool IsEqualArray(List<byte> l1, int offset1, List<byte> l2, int offset2, int count)
		{
			if (offset1 + count > l1.Count || offset2 + count > l2.Count) return false;

			for (int i = 0; i < count; i++)
			{
				if (l1[offset1] != l2[offset2]) return false;
				offset1++;
				offset2++;
			}

			return true;
		}

		public static bool IsEqualArray(List<byte> l1, int offset1, byte[] l2, int offset2, int count)
		{
			if (offset1 + count > l1.Count || offset2 + count > l2.Length) return false;

			for (int i = 0; i < count; i++)
			{
				if (l1[offset1] != l2[offset2]) return false;
				offset1++;
				offset2++;
			}

			return true;
		}

		/// <summary>
		/// The string == operator compares content, so two distinct strings with the same
		/// characters match, and two null entries at the same index also count as equal.
		/// </summary>
		public static bool IsEqualArray(List<string> l1, List<string> l2)
		{
			if (l1.Count != l2.Count) return false;

			for (int i = 0; i < l1.Count; i++)
			{
				if (l1[i] != l2[i]) return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Rounds in place and returns the same array, so the caller's array is changed. Math.Round
		/// works on double here with its default midpoint rule, so 1.25 to 1 decimal gives 1.2.
		/// </summary>
		public static float[] RoundValues(float[] f, int decimals)
		{
			for (int i = 0; i < f.Length; i++)
				f[i] = (float)Math.Round(f[i], decimals);

			return f;
		}

		#region binary search

		/// <summary>
		/// search for the index in the array with the smallest value such that value>=<paramref name="val"/>, where the values in the array must already be sorted
		/// </summary>
		public static int LowerBound(int[] array, int val)
		{
			// ub starts at Length, so a val above every element returns array.Length and an empty
			// array returns 0. For example, {1,3,3,5} with val 3: mb 2 (3>=3) sets ub 2, mb 1
			// (3>=3) sets ub 1, and mb 0 (1<3) sets lb 1, so the result is 1, the first 3.
			int lb = 0, ub = array.Length;
			while (ub > lb)
			{
				int mb = (lb + ub) / 2;
				int v = array[mb];
				if (v >= val)
					ub = mb;
				else
					lb = mb + 1;
			}
			return ub;
		}


		/// <summary>
		/// search for the index in the array with the smallest value such that value>=<paramref name="val"/>, where the values in the array must already be sorted
		/// </summary>
		public static int LowerBound(float[] array, float val)
		{
			// A NaN val fails every >= test, so lb climbs past each midpoint and the result is
			// array.Length.
			int lb = 0, ub = array.Length;
			while (ub > lb)
			{
				int mb = (lb + ub) / 2;
				float v = array[mb];
				if (v >= val)
					ub = mb;
				else
					lb = mb + 1;
			}
			return ub;
		}


		/// <summary>
		/// search for the index in the array with the smallest value such that value>=<paramref name="val"/>, where the values in the array must already be sorted
		/// </summary>
		public static int LowerBound<T>(T[] array, T val) where T : IComparable<T>
		{
			int lb = 0, ub = array.Length;
			while (ub > lb)
			{
				int mb = (lb + ub) / 2;
				T v = array[mb];
				// CompareTo(val) >= 0 stands in for >=, so with duplicates the index of the first
				// equal element is returned.
				if (v.CompareTo(val) >= 0)
					ub = mb;
				else
					lb = mb + 1;
			}
			return ub;
		}

		#endregion

    }
}
