/*
 * Keeps a cached blacklist of features for one query mold and answers whether a feature may be
 * queried. The constructor loads the list. Each Check may reload it, either on every tenth call or
 * once more than 180 seconds have passed since the last successful load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QueryCilent.FliterService;
using System.ServiceModel;

namespace QueryCilent
{
    public class Fliter
    {
        private const int _clearNumber = 10;
        private const int _getSpan = 180; //秒
        private DateTime _lastQueryTime;
        List<BlackNote> _blackNoteList = new List<BlackNote>();

        private QueryMold _mold;
        private int _queryCount = 0;

        public Fliter(QueryMold Mold)
        {
            _lastQueryTime = DateTime.Now;
            _mold = Mold;
            GetBlackList();
        }
        public bool Check(string feature)
        {
            _queryCount++;
            if (_queryCount % _clearNumber == 0)
            {
                // The count-based reload ignores the timer, and resetting the count keeps the
                // cycle at ten calls.
                GetBlackList();
                _queryCount = 0;
            }
            else
            {
                if (DateTime.Now.Subtract(_lastQueryTime).TotalSeconds > _getSpan)
                {
                    GetBlackList();
                }
            }

            bool containa = _blackNoteList.Any(n => n.Feature == feature);
            return !containa;
        }

        public void GetBlackList()
        {
            QueryFliterServiceClient client = new QueryFliterServiceClient();
            try
            {
                client.Open();
                // If the service call fails, the exception is swallowed. The previous list and
                // timestamp stay in place, so the timed reload is retried on the next Check after
                // the 180-second span.
                _blackNoteList = client.GetBlackNoteList().Where(n => n.Mold == _mold).ToList();
                _lastQueryTime = DateTime.Now;
                client.Close();

            }
            catch (Exception)
            {
            }
            finally
            {
                client.Abort();
            }
        }
    }
}
