/*
 * List helpers: an in-place random shuffle, and array and dictionary builders that project each
 * element in index order.
 */
using System;
using System.Collections.Generic;

internal static class IListExtensions
{
	public static void Shuffle<T>(this IList<T> list, Random random)
	{
		// Fisher–Yates: with 3 items, remaining=3 swaps a random index 0–2 into slot 2, then remaining=2 swaps
		// index 0–1 into slot 1, and the loop stops at 1.
		for (int remaining = list.Count; remaining > 1; remaining--)
		{
			int index = random.Next(remaining);
			T value = list[index];
			list[index] = list[remaining - 1];
			list[remaining - 1] = value;
		}
	}

	public static TResult[] ToArray<TSource, TResult>(this IList<TSource> list, Func<TSource, TResult> func)
	{
		TResult[] result = new TResult[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			result[i] = func(list[i]);
		}
		return result;
	}

	public static Dictionary<TKey, TElement> ToDictionary<TSource, TKey, TElement>(this IList<TSource> list, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
	{
		Dictionary<TKey, TElement> result = new Dictionary<TKey, TElement>();
		for (int i = 0; i < list.Count; i++)
		{
			// Dictionary.Add throws ArgumentException when two elements map to the same key, so
			// keys must be unique.
			result.Add(keySelector(list[i]), elementSelector(list[i]));
		}
		return result;
	}
}
