/*
 * Holds the PlayableMedia items of one IOSMediaManager, with lookups by id or path. Add reserves
 * an id from the manager's MediaDB before inserting a new item, and item change handling keeps
 * each item's Parent pointing at this list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Media;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    class PlayableMediaList : DataItemList<PlayableMedia, IPlayableMedia>, IPlayableMediaList
    {
        IOSMediaManager owner;
        public PlayableMediaList(IOSMediaManager owner)
        {
            this.owner = owner;
        }

        IPlayableMedia IPlayableMediaList.Find(object id)
        {
            // The id must be a boxed long; a boxed int or any other type makes the cast throw.
            return Find((long)id);
        }

        public IPlayableMedia Find(long id)
        {
            foreach (PlayableMedia m in this)
            {
                if (m.Id == id)
                {
                    return m;
                }
            }

            return null;
        }

        public IPlayableMedia Find(string path)
        {
            foreach (PlayableMedia m in this)
            {
                // string.Compare is case-sensitive, so paths differing only in letter case do not
                // match.
                if (string.Compare(m.Path, path) == 0)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>
        /// 向目标端导入文件
        /// </summary>
        /// <param name="destFileName">临时目录中格式转换后的文件名</param>
        /// <param name="category">导入到哪个类目</param> 
        public IPlayableMedia Add(string destFileName, MediaCategoryType category)
        {
            // The id is reserved from the database under the mapped category before the item
            // enters the list. For example, HomeVideos reserves a Movie id.
            PlayableMedia media = new PlayableMedia(destFileName, category);
            long id;
           
            //申请新的ID
            this.MediaManager.MediaDB.BeginAddMedia(out id, IOSMediaManager.CategoryToDBCategory(category));
            media.Assign(id);
            //加入列表
            this.Add(media);
            return media;
        }

        protected override void OnItemChanged(ZALRELIN.Device.DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);
            // Parent is set to this list on both add and remove.
            if (e.Action == DataItemAction.Add || e.Action == DataItemAction.Remove)
            {
                ((PlayableMedia)e.DataItem).Parent = this;
            }
        }

        public IOSMediaManager MediaManager
        {
            get
            {
                return this.owner;
            }
        }
    }
}
