/*
 * Picks one named event at random. The constructor deals each event its own set of distinct
 * tickets from 1 to precision, in proportion to its rate. Select then draws a ticket and returns
 * the event holding it. Tickets left unassigned when the rates sum below 1 make Select return
 * null.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public class RandomSelector
{
    private readonly int _precision;
    private readonly List<(string eventName, HashSet<int> set)> _randMap;

    public RandomSelector(int precision, Dictionary<string, float> events)
    {
        var sumOfRates = 0M;
        _precision = precision;

        List<int> list = Enumerable.Range(start: 1, count: precision).ToList();
        _randMap = new List<(string, HashSet<int>)>();

        foreach ((string eventName, float rate) in events)
        {
            // The running total is kept in decimal and checked after each event is added, so a
            // total of exactly 1 is allowed. The exception comes from whichever event pushes the
            // total past 1.
            sumOfRates += (decimal)rate;
            if (sumOfRates > 1.0M)
            {
                throw new Exception("The Sum of rate must lower than 1.");
            }

            var set = new HashSet<int>();
            // The ticket count is precision × rate converted to int, so precision 100 at rate
            // 0.333 gives 33 tickets.
            for (var i = 0; i < Convert.ToInt32(precision * rate); i++)
            {
                if (list.Count <= 0)
                {
                    break;
                }

                int rand = list[Utils.NextRandInt(0, list.Count - 1)];
                set.Add(rand);
                // Each drawn ticket leaves the shared pool, so no two events hold the same number.
                // Once the pool is empty, later events get fewer tickets or none.
                list.Remove(rand);
            }

            _randMap.Add((eventName, set));
        }
    }

    public string Select()
    {
        // The draw uses the same 1 to precision range the tickets were dealt from, and events are
        // checked in the order they were added.
        int rand = Utils.NextRandInt(1, _precision);
        foreach ((string eventName, HashSet<int> set) in _randMap)
        {
            if (set.Contains(rand))
            {
                return eventName;
            }
        }
        return null;
    }
}
