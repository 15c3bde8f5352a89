/*
 * A story chosen for a printout: its iNews story id and its slug (the name shown for it). The
 * print requests carry the ids.
 */
using System;

namespace PrintClient
{
    public class Story
    {
        public String id;
        public String name;

        public Story(String id, String name)
        {
            this.id = id;
            this.name = name;
        }
    }
}
