/*
 * MediaPath whose existence and timestamp checks always use the data-services URI access, even for
 * local file URIs.
 */
using Ellemex.Framework.SmmContracts;
using System;

namespace Ellemex.Framework.SmmBasics
{
  public class NonlocalMediaPathTester : MediaPath
  {
    public NonlocalMediaPathTester(string windowsPath, bool isDirectory = false)
      : base(windowsPath, isDirectory)
    {
    }

    public NonlocalMediaPathTester(IVolumeDescriptor volumeDescriptor, string pathOnVolume, bool isDirectory = false)
      : base(volumeDescriptor, pathOnVolume, isDirectory)
    {
    }

    public override bool IsExisting()
    {
      return NonlocalMediaPathTester.NonlocalIsExisting(this.FindUri());
    }

    public override DateTime TryGetLastWriteTimeUtc()
    {
      // When the volume has no current path, FindUri gives null and the result is
      // DateTime.MinValue.
      return NonlocalMediaPathTester.TryNonlocalGetLastWriteTimeUtc(this.FindUri());
    }
  }
}
