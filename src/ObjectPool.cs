/*
 * Returns list items in order and restarts at index 0 after the last, first calling Shuffle on the
 * list when shuffle_on_cycle is set; an empty list makes Next throw.
 */
using System.Collections.Generic;

public class ObjectPool<T>
{
    List<T> items;
    bool shuffle_on_cycle;
    int next_index;

    public ObjectPool(List<T> items, bool shuffle_on_cycle)
    {
        this.items = items;
        this.shuffle_on_cycle = shuffle_on_cycle;
    }

    public void Shuffle()
    {
        items.Shuffle();
        next_index = 0;
    }

    public T Next()
    {
        if (next_index >= items.Count)
        {
            next_index = 0;
            if (shuffle_on_cycle)
                items.Shuffle();
        }
        return items[next_index++];
    }
}
