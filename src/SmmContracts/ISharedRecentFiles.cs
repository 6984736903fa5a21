/*
 * COM-visible contract for tracking recently used files by media object id: callers report use,
 * removal and id changes, and read the list back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    [Guid("6A80090D-030D-4D5F-86CE-19BB7E3F5C0E"), ComVisible(true)]
    public interface ISharedRecentFiles
    {
        void OnFileUsed(IMediaObjectId fileId);
        [ComVisible (false)] void OnFilesUsed (IEnumerable<IMediaObjectId> fileIds);
        void OnFileRemoved(IMediaObjectId fileId);
        void OnFileChanged(IMediaObjectId oldFileId, IMediaObjectId newFileId);
        /// <summary>
        /// Hidden from COM; COM clients see the non-generic ComFileIds and not this generic list.
        /// </summary>
        [ComVisible (false)]
        IList<IMediaObjectId> FileIds { get; }
        IEnumerable ComFileIds { get; }
        int MaxFilesCount { get; set; }
    }
}
