/*
 * Shape of one archived event row, keyless and read-only, queried through the Arc_Event_View set
 * of DB.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;

namespace SyneLin.Models
{
    [Keyless]
    public class Arc_Event_View_Model
    {
        public string full_name { get; set; }
        public string sn { get; set; }
        public string _event { get; set; }
        public DateTime event_date { get; set; }

    }
}
