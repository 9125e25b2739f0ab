/*
 * Runs callbacks at scheduled times: Update accumulates elapsed time since the scheduler started
 * and fires stored events in the order they were added. Times are absolute, not relative to the
 * previous event.
 */
using System;
using System.Collections.Generic;

namespace Explosive
{
    class EventScheduler
    {
        public delegate void Func();

        struct Event
        {
            public Func func;
            public float time;

            public Event(float t, Func f)
            {
                func = f;
                time = t;
            }
        }

        List<Event> events = new List<Event>();
        float time = 0;
        int current = 0;

        public EventScheduler() { }

        public void Add(float time, Func f)
        {
            events.Add(new Event(time, f));
        }

        public bool Done { get { return current == events.Count; } }

        public void Update(float dt)
        {  
            if (Done) return;
            
            time += dt;
            // Only the next event is checked, and at most one fires per Update. Events added out
            // of time order still fire in insertion order.
            if (time >= events[current].time)
            {
                events[current].func();
                current++;
            }
        }
    }
}
