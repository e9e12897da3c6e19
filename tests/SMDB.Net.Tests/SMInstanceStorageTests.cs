using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SMDBSupport.Tests
{
  /// <summary>
  /// All tests share the one data file, so they stay in one class and each starts from SaveAllInstanceData
  /// </summary>
  public class SMInstanceStorageTests
  {
	[Fact]
	public void GuidsNameTheProgramAndTheLibrary()
	{
	  Assert.Equal(new Guid("96E1DB95-AD20-49AB-A113-F7C53F937E5C"), SMInstanceStorage.AppGuid);
	  Assert.Equal(new Guid("11188FD8-6DA1-4C70-85EF-A00A7411BCF7"), SMInstanceStorage.AssemblyGuid);
	  Assert.NotEqual(SMInstanceStorage.AppGuid, SMInstanceStorage.AssemblyGuid);
	}

	[Fact]
	public void DataFoldersAreCreatedInsideTheirSpecialFolders()
	{
	  string sGuid = SMInstanceStorage.AppGuid.ToString("B").ToUpper();
	  (Environment.SpecialFolder, Func<string>)[] aFolders =
	  {
		(Environment.SpecialFolder.LocalApplicationData, () => SMInstanceStorage.UserDataFolder),
		(Environment.SpecialFolder.ApplicationData, () => SMInstanceStorage.UserRoamingDataFolder),
		(Environment.SpecialFolder.CommonApplicationData, () => SMInstanceStorage.AllUsersDataFolder)
	  };
	  foreach ((Environment.SpecialFolder folder, Func<string> getFolder) in aFolders)
	  {
		string sExpected = Path.Combine(Environment.GetFolderPath(folder), sGuid) + Path.DirectorySeparatorChar;
		if (Directory.Exists(sExpected))
		  Directory.Delete(sExpected, true);
		Assert.Equal(sExpected, getFolder());
		Assert.True(Directory.Exists(sExpected));
	  }
	}

	[Fact]
	public void ManyTaggedValuesAreSavedReadAndUpdated()
	{
	  Dictionary<string, string> all = new Dictionary<string, string> { { "a", "1" }, { "b", "2" }, { "c", "3" } };
	  SMInstanceStorage.SaveAllInstanceData(all);
	  Assert.Equal(all, SMInstanceStorage.ReadAllInstanceData());
	  Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "c", "3" } }, SMInstanceStorage.ReadInstanceData("a", "c"));
	  Assert.Equal(all, SMInstanceStorage.ReadInstanceData());
	  SMInstanceStorage.UpdateInstanceData(new Dictionary<string, string> { { "b", "9" }, { "d", "4" } });
	  Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "9" }, { "c", "3" } }, SMInstanceStorage.ReadAllInstanceData());
	}
  }
}
