/*
 * Adds a ForEach extension method that runs an action on each element of any sequence, in order.
 */
using System;
using System.Collections.Generic;

public static class LinqExtension
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var element in source)
        {
            action(element);
        }         
    }
} 
