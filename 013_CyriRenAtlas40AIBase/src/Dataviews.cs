/*
 * Holds the data views for a query in an array of slots. A ledger query gets six slots with its
 * own Dataview first, and any other query gets five. The query's snapshots fill the slots after
 * that, and the array grows one slot at a time if they run out.
 */
using System;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AIBase
{
    public class Dataviews
    {
        private Dataview[] _dataviews;

        public Dataviews()  {}

        public Dataviews(Query query)
        {
            var i = 0;
            switch (query.QueryType)
            {
                case QueryType.Ledger:
                    _dataviews = new Dataview[6];
                    _dataviews[i++] = new Dataview(query);
                    break;
                default:
                    _dataviews = new Dataview[5];
                    break;
            }

            foreach (var snapshot in query.Snapshots)
            {
                // Grows the array when there are more snapshots than slots: five,
                // or five after the ledger view.
                if (i == _dataviews.Length) Array.Resize(ref _dataviews, i + 1);
                _dataviews[i++] = snapshot;
            }
        }

        /// <summary>
        /// Counts filled slots only, so unused null slots are not counted.
        /// </summary>
        public int Count
        {
            get
            {
                var count = 0;
                for (var i = 0; i < _dataviews.Length; i++)
                {
                    if (_dataviews[i] != null) count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Returns and replaces the array itself, unused null slots included.
        /// </summary>
        public Dataview[] Views
        {
            get
            {
                return _dataviews;
            }
            set
            {
                _dataviews = value;
            }
        }
    }
}
