/*
 * Shape of one monthly archive row, keyless and read-only, queried through the Arc_Month_View set
 * of DB.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;

namespace SyneLin.Models
{
    [Keyless]
    public class Arc_Month_View_Model
    {
        public string full_name { get; set; }
        public string sn { get; set; }
        public double volume { get; set; }
        public DateTime mont_date { get; set; }

    }
}
