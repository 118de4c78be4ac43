using System.Collections.Generic;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// A list of popups kept in creation-time order; the comparers truncate the time difference to
    /// whole seconds, so items under a second apart compare equal.
    /// </summary>
    public class PopupDataList : List<PopupData>
    {
        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="reverse">升序（True)或者降序</param>
        public void SortByCreatDate(bool reverse)
        {
            if(reverse)
                Sort((x,y)=>(int)(x.CreatTime-y.CreatTime).TotalSeconds);
            else
                Sort((x, y) => (int)(y.CreatTime - x.CreatTime).TotalSeconds);
        }

        /// <summary>
        /// 按时间插入
        /// </summary>
        /// <param name="data"></param>
        public void InsertByDate(PopupData data)
        {
            if (Count == 0)
            {
                Add(data);
                return;
            }
            for (int i = 0;i<Count;i++)
            {
                // The new item goes before the first item newer than it, or after the last item.
                if (this[i].CreatTime>data.CreatTime)
                {
                    Insert(i,data);
                    return;
                }
            }
            Add(data);

        }
    }
}
