/*
 * Entity Framework Core context that exposes UUG records and three keyless archive sets; the
 * provider and connection come only from options passed to the constructor.
 */
using Microsoft.EntityFrameworkCore;
using SyneLin.Models;

namespace SyneLin.Data
{
    public class DB : DbContext
    {
        public DB(DbContextOptions<DB> options) : base(options)
        { }
        /// <summary>
        /// вывод данных   UUG
        /// </summary>
        public DbSet<UUG_Model> UUG { get; set; }

        public DbSet<Arc_Day_View_Model> Arc_Day_View { get; set; }
        public DbSet<Arc_Event_View_Model> Arc_Event_View { get; set; }
        public DbSet<Arc_Month_View_Model> Arc_Month_View { get; set; }

    }
}
