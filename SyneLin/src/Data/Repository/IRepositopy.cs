/*
 * Declares read-only queries over archive day, event and month views, each filtered by sn, plus
 * one day query spanning a whole month.
 */
using System.Collections.Generic;
using SyneLin.Models;

namespace SyneLin.Data.Repository
{
    interface IRepositopy
    {
        IEnumerable<UUG_Model> GetAllItems();
        IEnumerable<Arc_Day_View_Model> GetArcDayItems(string sn);
        IEnumerable<Arc_Day_View_Model> GetArcDayItemsMonth(int year, int month);
        IEnumerable<Arc_Event_View_Model> GetArcEventItems(string sn);
        IEnumerable<Arc_Month_View_Model> GetArcMonthItems(string sn);
    }
}
