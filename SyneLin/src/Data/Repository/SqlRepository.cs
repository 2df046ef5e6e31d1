/*
 * Answers the repository queries with LINQ filters over views held by the injected DB context, so
 * each result is evaluated only when the caller enumerates it.
 */
using System.Collections.Generic;
using System.Linq;
using SyneLin.Models;

namespace SyneLin.Data.Repository
{
    public class SqlRepository : IRepositopy
    {
        private readonly DB _context;
        public SqlRepository(DB context)
        {
            _context = context;
        }
        public IEnumerable<UUG_Model> GetAllItems()
        {
            return _context.UUG;
        }
        public IEnumerable<Arc_Day_View_Model> GetArcDayItems(string sn)
        {
            return _context.Arc_Day_View.Where(b => b.sn == sn);
        }
        public IEnumerable<Arc_Day_View_Model> GetArcDayItemsMonth(int year, int month)
        {
            // Both year and month of day_arc must match, so 2023 and 3 give only March 2023; rows
            // come grouped by sn, then in ascending date order.
            return _context.Arc_Day_View.Where(b => b.day_arc.Year == year & b.day_arc.Month == month).OrderBy(b => b.sn).ThenBy(b => b.day_arc);
        }
        public IEnumerable<Arc_Event_View_Model> GetArcEventItems(string sn)
        {
            return _context.Arc_Event_View.Where(b => b.sn == sn);
        }
        public IEnumerable<Arc_Month_View_Model> GetArcMonthItems(string sn)
        {
            return _context.Arc_Month_View.Where(b => b.sn == sn);
        }
    }
}
