/*
 * xUnit tests of the static SMInstanceStorage API. They check the fixed program and library GUIDs,
 * and data folders named after the program GUID and created on demand. They check a connection
 * string kept as a template with the database name replaced, and tagged values saved, replaced,
 * read and updated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Loader;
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
	  // Format "B" wraps the GUID in braces; upper-cased, it is the expected folder name.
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
		// Removed first, so the check below proves the getter creates the folder, which it returns
		// with a trailing separator.
		if (Directory.Exists(sExpected))
		  Directory.Delete(sExpected, true);
		Assert.Equal(sExpected, getFolder());
		Assert.True(Directory.Exists(sExpected));
	  }
	}

	[Fact]
	public void ConnectionStringIsStoredAsTemplateAndLoadedAtStart()
	{
	  SMInstanceStorage.SaveAllInstanceData(new Dictionary<string, string>());
	  SMInstanceStorage.SetInstanceConnectionString("Server=h;Database=Sales;", "Sales");
	  // Saved for "Sales" and read for "Stock": the stored form is "Server=h;Database={0};" and
	  // the requested name fills the placeholder.
	  Assert.Equal("Server=h;Database=Stock;", SMInstanceStorage.GetInstanceConnectionString("Stock"));
	  Assert.Equal("Server=h;Database={0};", SMInstanceStorage.ReadInstanceData("Connection"));
	  // A second load of the assembly in a new AssemblyLoadContext has fresh static state, so the
	  // next assert shows the value is read back from storage, as on a later start.
	  Type nextStart = new AssemblyLoadContext(null).LoadFromAssemblyPath(typeof(SMInstanceStorage).Assembly.Location).GetType(typeof(SMInstanceStorage).FullName);
	  Assert.Equal("Server=h;Database=Stock;", nextStart.GetMethod("GetInstanceConnectionString").Invoke(null, new object[] { "Stock" }));
	  // Other braces in the string come back unchanged.
	  SMInstanceStorage.SetInstanceConnectionString("Driver={x};Pwd={a}b};Database=Sales;", "Sales");
	  Assert.Equal("Driver={x};Pwd={a}b};Database=Stock;", SMInstanceStorage.GetInstanceConnectionString("Stock"));
	}

	[Fact]
	public void OneTaggedValueIsAddedReplacedAndRead()
	{
	  SMInstanceStorage.SaveAllInstanceData(new Dictionary<string, string>());
	  SMInstanceStorage.SaveInstanceData("Theme", "Light");
	  // The second save replaces the first, and '=' inside a value is kept.
	  SMInstanceStorage.SaveInstanceData("Theme", "Dark=1");
	  Assert.Equal("Dark=1", SMInstanceStorage.ReadInstanceData("Theme"));
	  Assert.Null(SMInstanceStorage.ReadInstanceData("Missing"));
	}

	[Fact]
	public void ManyTaggedValuesAreSavedReadAndUpdated()
	{
	  Dictionary<string, string> all = new Dictionary<string, string> { { "a", "1" }, { "b", "2" }, { "c", "3" } };
	  SMInstanceStorage.SaveAllInstanceData(all);
	  Assert.Equal(all, SMInstanceStorage.ReadAllInstanceData());
	  Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "c", "3" } }, SMInstanceStorage.ReadInstanceData("a", "c"));
	  // With no tags given, every pair is returned.
	  Assert.Equal(all, SMInstanceStorage.ReadInstanceData());
	  // "b" exists and is changed; "d" does not exist and, as the next assert expects, is not
	  // added.
	  SMInstanceStorage.UpdateInstanceData(new Dictionary<string, string> { { "b", "9" }, { "d", "4" } });
	  Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "9" }, { "c", "3" } }, SMInstanceStorage.ReadAllInstanceData());
	}
  }
}
