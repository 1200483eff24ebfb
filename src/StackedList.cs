/*
 * Wraps a List as a stack whose top is the last element and tracks its size in currHeight; the
 * underlying list is exposed through list.
 */
using System.Collections.Generic;
using UnityEngine;

public class StackedList<T>
{
    List<T> _list;
    int currHeight;

    public List<T> list
    {
        get
        {
            return _list;
        }
    }

    public int Count
    {
        get
        {
            return currHeight;
        }
    }

    public StackedList()
    {
        _list = new List<T>();
        currHeight = 0;
    }

    /// <summary>
    /// Pushes an element to the back of the stackedlist
    /// </summary>
    public void Push(T elm)
    {
        _list.Add(elm);
        currHeight++;
    }

    public T Peek()
    {
        // An empty stack yields default(T) from Peek and Pop instead of throwing.
        if (currHeight == 0)
            return default(T);

        return _list[currHeight - 1];
    }

    public T Pop()
    {
        if (currHeight <= 0)
        {
            return default(T);
        }

        T elm = _list[currHeight - 1];
        _list.RemoveAt(currHeight - 1);
        currHeight--;

        return elm;
    }

    public void Remove(T elm)
    {
        // The count drops only when an element was found and removed.
        if (_list.Remove(elm))
            currHeight--;
    }

    public void RemoveAt(int index)
    {
        // A bad index throws before the count changes.
        _list.RemoveAt(index);
        currHeight--;
    }

    public void Flush()
    {
        // A new list replaces the old one, so a list reference taken earlier keeps the old
        // contents.
        _list = new List<T>();
        currHeight = 0;
    }
}
