/*
 * Shape of one daily archive row, read through the Arc_Day_View set of DB.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;

namespace SyneLin.Models
{
    /// <summary>
    /// With no key, EF Core never tracks these rows, so they can be queried but not saved back.
    /// </summary>
    [Keyless]
    public class Arc_Day_View_Model
    {
        public string full_name { get; set; }
        public string sn { get; set; }
        public double volume { get; set; }
        public double work_volume { get; set; }
        public DateTime day_arc { get; set; }
        public double correction { get; set; }
        public double pressure { get; set; }
        public double temperature { get; set; }
        public double meters { get; set; }
    }

}
