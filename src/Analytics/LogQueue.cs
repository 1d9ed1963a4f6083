/*
 * Holds log entries in a list that several threads can share; adders signal through Added, and a
 * consumer snapshots the entries, then deletes the ones it has handled.
 */
using System;
using System.Collections.Generic;

namespace WDTeenyInstaller.Analytics
{
    public class LogQueue
    {
        private readonly List<string> _items = new List<string>();

        public event EventHandler Added;

        public void Add(string item)
        {
            lock (_items)
            {
                _items.Add(item);
            }
            // The event is raised outside the lock, so handlers can call back into the queue.
            Added?.Invoke(this, EventArgs.Empty);
        }

        public List<string> GetAllItems()
        {
            lock (_items)
            {
                return new List<string>(_items);
            }
        }

        public void DeleteItems(List<string> items)
        {
            lock (_items)
            {
                foreach (var item in items)
                {
                    // Each call removes only the first equal entry, so a duplicate is deleted once
                    // per listed copy.
                    _items.Remove(item);
                }
            }
        }
    }
}
