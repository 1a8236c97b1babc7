/*
 * Holds a sort field and a sort direction for contest lists, as two public settable fields set by
 * the constructor.
 */
using TelleDex.Common;
using UnityEngine;

namespace TelleDex.DataModel.ContestData
{
    public class ContestsSorter
    {
        public ContestsSortBy sortBy;
        public SortDirection sortDirection;

        public ContestsSorter(ContestsSortBy sortBy, SortDirection sortDirection)
        {
            this.sortBy = sortBy;
            this.sortDirection = sortDirection;
        }
    }
}
