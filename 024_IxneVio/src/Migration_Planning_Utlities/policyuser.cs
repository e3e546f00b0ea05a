/*
 * Plain data holder pairing a name with checkbox and searchinghighlites flags.
 */
using System;

namespace IxneVio.Migration_Planning_Utlities
{
    class policyuser
    {
        public bool checkbox { get; set; }
        public string name { get; set; }
        public Boolean searchinghighlites { get; set; }
    }
}
