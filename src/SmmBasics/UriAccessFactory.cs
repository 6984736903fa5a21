/*
 * Maps managed accessor interface types to the accessor names that the NMDS URI access layer
 * expects. It opens URIs or directory entries as COM objects of those types. The map starts with
 * the NMDS and NMDevS accessors and can be extended through AddAccessor; both opening methods look
 * up typeof(T) in it and cast the returned object to T. The COM factory is created once, when the
 * class initializes. If creating it fails with a COM error or a missing file, the field stays null
 * and OpenUriAs returns null on every call; other creation failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Ellemex.Framework.Toolkit;
using NMDataServicesLib;

namespace Ellemex.Framework.SmmBasics
{
    public static class UriAccessFactory
    {
        // -----------------------------------------------------------------------------------

        #region private fields

        private static readonly Dictionary<Type, string> accessorMap = new Dictionary<Type, string>
                                                                            {
                                                                                {
                                                                                    typeof (INMDSDirEntryBasicInfo),
                                                                                    "NMDS.Accessor.BasicInfo"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSDirectory),
                                                                                    "NMDS.Accessor.Directory"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSGetObjectMediaType),
                                                                                    "NMDS.Accessor.GetObjectMediaType"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSGetObjectMetaData2),
                                                                                    "NMDS.Accessor.GetObjectMetaData"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSGetObjectMetaData),
                                                                                    "NMDS.Accessor.GetObjectMetaData"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSGetObjectThumbnail),
                                                                                    "NMDS.Accessor.GetObjectThumbnail"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSGetObjectThumbnail2),
                                                                                    "NMDS.Accessor.GetObjectThumbnail2"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSCreateStream),
                                                                                    "NMDS.Accessor.CreateStream"
                                                                                },
                                                                                {
                                                                                    typeof (
                                                                                        INMDSFileSystemOperations),
                                                                                    "NMDS.Accessor.FilesystemOperations"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSDirEntrySourceInfo),
                                                                                    "NMDS.Accessor.SourceInfo"
                                                                                },
                                                                                {
                                                                                    typeof (INMDSSubscribeEvents),
                                                                                    "NMDS.Accessor.SubscribeEvents"
                                                                                },
                                                                                {
                                                                                    typeof (DeviceConnectorLib.INMDevSDeviceInfo),
                                                                                    "NMDevS.Accessor.DeviceInfo"
                                                                                },
                                                                                {
                                                                                    typeof (DeviceConnectorLib.INMDSDeviceControl),
                                                                                    "NMDevS.Accessor.DeviceControl"
                                                                                },
                                                                                {
                                                                                    typeof (DeviceConnectorLib.INMDevSPlaceholderTranslator),
                                                                                    "NMDevS.Accessor.PlaceholderTranslator"
                                                                                }
                                                                            };

        /// <summary>
        /// Null when CreateFactory could not create the COM class. Because this is a static field
        /// initializer, an exception rethrown by CreateFactory surfaces as
        /// TypeInitializationException on first use of the class.
        /// </summary>
        private static INMDSUriAccessFactory uriAccessFactory = CreateFactory();
        #endregion

        // -----------------------------------------------------------------------------------

        #region helper methods

        public static void Initialize()
        {
        }
        #endregion

        // -----------------------------------------------------------------------------------

        #region public methods

        public static void AddAccessor(Type accessorType, string accessorName)
        {
            // Registering the same pair again does nothing. A type already bound to a different
            // name throws ArgumentException naming the existing name, and the map is left
            // unchanged. Several types may share one name, as the two metadata interfaces already
            // do.
            if (accessorMap.ContainsKey(accessorType))
            {
                if (accessorMap[accessorType] != accessorName)
                {
                    throw new ArgumentException(
                        string.Format(CultureInfo.InvariantCulture, "The accessorType is already connected to another accessorName:{0}",
                                      accessorMap[accessorType]), "accessorName");
                }
            }
            else
            {
                accessorMap[accessorType] = accessorName;
            }
        }

        public static T OpenUriAs<T>(Uri uri) where T : class
        {
            // Returns null, with no further checks, when the COM factory is unavailable, even if
            // uri is null.
            if (uriAccessFactory == null)
                return null;

            // An unregistered T makes this lookup throw KeyNotFoundException, which happens before
            // the null check on uri.
            var accessor = accessorMap[typeof(T)];
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            // AbsoluteUri gives the escaped form, so characters such as spaces arrive as %20.
            var uriString = uri.AbsoluteUri;
            if (uriString.EndsWith(":///", StringComparison.Ordinal))
            {
                uriString = uriString.Replace("///", "//");
            }

            try
            {
                // The returned COM object is cast to T; an object of another type throws
                // InvalidCastException.
                return (T) uriAccessFactory.OpenUriAs(uriString, accessor);
            }
            catch (Exception ex)
            {
                // COM errors, as classified by ExceptionExtensions.IsComException, are swallowed
                // and reported as a null result; every other exception is rethrown by the bare
                // throw, which keeps its stack.
                if (ExceptionExtensions.IsComException(ex) == false)
                {
                    throw;
                }
            }
            // Reached only after a swallowed COM error.
            return null;
        }

        /// <summary>
        /// Utility method that opens a directory acessor for a specified entry ID.
        /// </summary>
        /// <typeparam name="T">Class of the object that should be opened.</typeparam>
        /// <param name="directory">Directory of interest.</param>
        /// <param name="entryId">Entry ID that should be addressed.</param>
        /// <returns>A COM object instance of the given type.</returns>
        public static T GetAccessorForId<T>(this INMDSDirectory directory, string entryId) where T : class
        {
            if (directory == null)
                throw new ArgumentNullException("directory");

            // Unlike OpenUriAs, this works without the factory, because the directory object
            // supplies the accessor; entryId is passed on unchecked.
            var accessor = accessorMap[typeof(T)];
            // The call is the COM directory's own method; this extension only turns T into the
            // accessor name and casts the result.
            return (T) directory.GetAccessorForId(entryId, accessor);
        }
        #endregion
        
        private static INMDSUriAccessFactory CreateFactory()
        {
            try
            {
                return new NMDSUriAccessFactoryClass();
            }
            catch (Exception ex)
            {
                // A COM error or a FileNotFoundException yields null without logging; anything
                // else is logged and rethrown.
                if (false == ExceptionExtensions.IsComException(ex) &&
                    false == (ex is FileNotFoundException))
                {
                    Logger.Error(ex.ToString());
                    throw;
                }
                return null;
            }
        }
    }
}
