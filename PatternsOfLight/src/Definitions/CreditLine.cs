/*
 * Holds three settable strings for one credit entry, a heading, a name and an extra line, which
 * the constructor fills together and which stay open to change afterwards.
 */
using System;

namespace PatternsOfLight.Definitions
{
    /// <summary>
    /// One entry of the title screen's credits.
    /// </summary>
    class CreditLine
    {
        public String Heading
        {
            get;
            set;
        }

        public String Name
        {
            get;
            set;
        }

        public String Extra
        {
            get;
            set;
        }

        public CreditLine(String heading, String name, String extra)
        {
            Heading = heading;
            Name = name;
            Extra = extra;
        }
    }
}
