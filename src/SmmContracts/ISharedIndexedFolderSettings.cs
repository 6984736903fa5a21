using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Intended for the SmartMedia Library to persist folders that are explicitly indexed
    /// </summary>
    [Guid("7CDEE7DE-4060-482D-B556-849F371EA2ED"), ComVisible(true)]
    public interface ISharedIndexedFolderSettings
    {
        void AddFolder(IMediaObjectId folderId);
        /// <summary>
        /// Hidden from COM because generic interfaces cannot be marshalled there; COM callers add
        /// folders one at a time through AddFolder.
        /// </summary>
        [ComVisible(false)] void AddFolders(IEnumerable<IMediaObjectId> folderIds);
        void RemoveFolder(IMediaObjectId folderId);
        void Clear();

        /// <summary>
        /// some change in a folder eg..renaming or moving
        /// </summary>
        void MediaObjectIdsChanged(IMediaObjectId oldId, IMediaObjectId newId);

        /// <returns>Sorted <see cref="IList{IMediaObjectId}"/> where the path sections are reverse sorted so as to allow the first match to be nearest in the tree</returns>
        [ComVisible (false)]
        IList<IMediaObjectId> FolderIds { get;  }
        /// <summary>
        /// Non-generic counterpart of FolderIds for COM clients, which cannot see
        /// IList&lt;IMediaObjectId&gt;.
        /// </summary>
        IEnumerable ComFolderIds { get;  }

        bool IndexSmallFiles { get; set; }

        bool IncludeWindowsLibrary { get; set; }

    }
}
