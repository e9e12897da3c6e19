/*
 * Keeps per-installation key=value settings in a text file under the user's local application
 * data, in a folder named by this assembly's GUID, and also resolves per-application data folders
 * named by the entry assembly's GUID. The static constructor creates the file if needed and caches
 * the "Connection" value as a format string, which SetInstanceConnectionString and
 * GetInstanceConnectionString then use. The other read and write methods go to the file on every
 * call and split lines with GetParts, so each sees what the others wrote without reloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SMDBSupport
{
  public static class SMInstanceStorage
  {
	#region Identifier constants

	private const string scConnect = "Connection";

	#endregion

	#region Static data

	private static readonly string assemblyGuid;
	private static string strConnectFormat;

	private static readonly string strDataPath;

	#endregion

	public static Guid AppGuid
	{
	  get
	  {
		Assembly assembly = Assembly.GetEntryAssembly();
		// Element [0] is read without a check, so this throws if the entry assembly carries no
		// GuidAttribute.
		return new Guid(((System.Runtime.InteropServices.GuidAttribute) assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)[0]).Value);
	  }
	}

	public static Guid AssemblyGuid
	{
	  get
	  {
		Assembly assembly = Assembly.GetExecutingAssembly();
		return new Guid(((System.Runtime.InteropServices.GuidAttribute) assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)[0]).Value);
	  }
	}

	public static string UserDataFolder
	{
	  get
	  {
		string sBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		// The folder name is the entry assembly's GUID in braces and upper case, and a trailing
		// separator is appended to the path.
		string sDataPath = Path.Combine(sBaseDir, AppGuid.ToString("B").ToUpper()) + Path.DirectorySeparatorChar;
		return CheckDir(sDataPath);
	  }
	}

	public static string UserRoamingDataFolder
	{
	  get
	  {
		string sBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		string sDataPath = Path.Combine(sBaseDir, AppGuid.ToString("B").ToUpper()) + Path.DirectorySeparatorChar;
		return CheckDir(sDataPath);
	  }
	}

	public static string AllUsersDataFolder
	{
	  get
	  {
		string sBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		string sDataPath = Path.Combine(sBaseDir, AppGuid.ToString("B").ToUpper()) + Path.DirectorySeparatorChar;
		return CheckDir(sDataPath);
	  }
	}

	/// <summary>
	/// Creates the folder and any missing parents when absent, so the folder properties always
	/// return an existing directory.
	/// </summary>
	private static string CheckDir(string dir)
	{
	  if (!Directory.Exists(dir))
	  {
		Directory.CreateDirectory(dir);
	  }
	  return dir;
	}

	/// <summary>
	/// Static constructor, check/create/read data file
	/// format required is line-item consisting of IDTAG=string value pairs
	/// </summary>
	static SMInstanceStorage()
	{
	  string[] strDataLines;
	  // Uses this assembly's GUID rather than the entry assembly's, so the data file location
	  // depends on this library and not on the running application.
	  assemblyGuid = AssemblyGuid.ToString("B").ToUpper();
	  // This stays in effect when the file has no Connection line, and GetInstanceConnectionString
	  // then returns this text unchanged, since it holds no placeholder.
	  strConnectFormat = "None assigned";
	  string sBaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), assemblyGuid);
	  strDataPath = Path.Combine(sBaseDir, "InstanceStorage.dat");
	  if (!Directory.Exists(sBaseDir))
	  {
		Directory.CreateDirectory(sBaseDir);
	  }
	  if (!File.Exists(strDataPath))
	  {
		File.WriteAllText(strDataPath, "");
	  }
	  strDataLines = File.ReadAllLines(strDataPath);
	  // If several Connection lines exist, the last one wins here, whereas
	  // ReadInstanceData(string) returns the first.
	  foreach (string line in strDataLines)
	  {
		string[] asParts = GetParts(line);
		if (asParts.Length == 2)
		{
		  switch (asParts[0])
		  {
			case scConnect:
			  strConnectFormat = asParts[1];
			  break;
		  }
		}
	  }
	}

	/// <summary>
	/// Get instance connection string from data
	/// </summary>
	/// <param name="databaseName">Name of database to fill-in</param>
	public static string GetInstanceConnectionString(string databaseName)
	{
	  // Example: a cached "Server=s;Database={0}" with "Sales" gives "Server=s;Database=Sales".
	  return string.Format(strConnectFormat, databaseName);
	}

	/// <summary>
	/// Set instance connectin string and update storage
	/// </summary>
	public static void SetInstanceConnectionString(string connectionString, string databaseName)
	{
	  // Braces are doubled first so string.Format later restores them as literals, and then every
	  // occurrence of databaseName becomes {0}. Example: "Server=s;Database=Sales" with "Sales"
	  // becomes "Server=s;Database={0}". An empty databaseName makes Replace throw.
	  strConnectFormat = connectionString.Replace("{", "{{").Replace("}", "}}").Replace(databaseName, "{0}");
	  SaveInstanceData(scConnect, strConnectFormat);
	}

	/// <summary>
	/// Get string associated with supplied storage class tag
	/// </summary>
	public static string ReadInstanceData(string storageClass)
	{
	  // Stays null when no line carries the tag.
	  string sReturn = null;
	  string[] sDataLines = File.ReadAllLines(strDataPath);
	  foreach (string line in sDataLines)
	  {
		string[] sKeyVal = GetParts(line);
		if ((sKeyVal.Length == 2) && (sKeyVal[0] == storageClass))
		{
		  sReturn = sKeyVal[1];
		  break;
		}
	  }
	  return sReturn;
	}

	public static Dictionary<string, string> ReadAllInstanceData()
	{
	  Dictionary<string, string> reader = new Dictionary<string, string>();
	  string[] sDataLines = File.ReadAllLines(strDataPath);
	  foreach (string line in sDataLines)
	  {
		string[] sKeyVal = GetParts(line);
		// Dictionary.Add throws on a repeated tag, so this needs each tag to appear at most once
		// in the file.
		if (sKeyVal.Length == 2)
		  reader.Add(sKeyVal[0], sKeyVal[1]);
	  }
	  return reader;
	}

	public static Dictionary<string, string> ReadInstanceData(params string[] storageClasses)
	{
	  Dictionary<string, string> reader = new Dictionary<string, string>();
	  string[] sDataLines = File.ReadAllLines(strDataPath);
	  // A null or empty list returns every entry, the same as ReadAllInstanceData.
	  if (storageClasses == null || storageClasses.Length == 0)
	  {
		foreach (string line in sDataLines)
		{
		  string[] sKeyVal = GetParts(line);
		  if (sKeyVal.Length == 2)
			reader.Add(sKeyVal[0], sKeyVal[1]);
		}
	  }
	  else
	  {
		foreach (string line in sDataLines)
		{
		  string[] sKeyVal = GetParts(line);
		  if (sKeyVal.Length == 2)
		  {
			if (Array.IndexOf(storageClasses, sKeyVal[0]) >= 0)
			  reader.Add(sKeyVal[0], sKeyVal[1]);
		  }
		}
	  }
	  return reader;
	}

	/// <summary>
	/// Store value in storage class tag, replace if necessary
	/// </summary>
	public static void SaveInstanceData(string storeageClass, string value)
	{
	  string[] sDataLines = File.ReadAllLines(strDataPath);
	  for (int i = 0; i < sDataLines.Length; i++)
	  {
		string[] asParts = GetParts(sDataLines[i]);
		// Only the first matching line is replaced before the whole file is rewritten. The cached
		// connection format is not updated here, so saving the Connection tag this way does not
		// change what GetInstanceConnectionString returns in this run.
		if (asParts.Length == 2 && asParts[0] == storeageClass)
		{
		  sDataLines[i] = String.Join("=", asParts[0], value);
		  File.WriteAllLines(strDataPath, sDataLines);
		  return;
		}
	  }
	  // When the tag is not found, it is appended as a new line.
	  File.AppendAllLines(strDataPath, new[] { String.Join("=", storeageClass, value) });
	}

	public static void SaveAllInstanceData(Dictionary<string, string> storageData)
	{
	  List<string> lines = new List<string>();
	  foreach (string key in storageData.Keys)
	  {
		lines.Add(String.Join("=", key, storageData[key]));
	  }
	  // Replaces the whole file, so any tag missing from the dictionary is dropped.
	  File.WriteAllLines(strDataPath, lines);
	}

	public static void UpdateInstanceData(Dictionary<string, string> storageData)
	{
	  string[] sDataLines = File.ReadAllLines(strDataPath);
	  int nChanged = 0;
	  for (int i = 0; i < sDataLines.Length; i++)
	  {
		string[] asParts = GetParts(sDataLines[i]);
		if (asParts.Length == 2)
		{
		  // Only tags already in the file are updated. Dictionary keys with no matching line are
		  // ignored, and every duplicate line of a tag is rewritten.
		  if (storageData.ContainsKey(asParts[0]))
		  {
			string val = String.Join("=", asParts[0], storageData[asParts[0]]);
			if (sDataLines[i] != val)
			{
			  sDataLines[i] = val;
			  ++nChanged;
			}
		  }
		}
	  }
	  // Skips the write when no line changed.
	  if (nChanged > 0)
		File.WriteAllLines(strDataPath, sDataLines);
	}

	/// <summary>
	/// Split data line into tag=value parts; works like String.SPlit(), except
	/// that there will always be only 2 (or zero) strings returned, and not 
	/// more than that if the value itself contains the '=' character
	/// </summary>
	private static string[] GetParts(string line)
	{
	  // Splits at the first '=': "a=b=c" gives "a" and "b=c", and "=x" gives an empty tag. A line
	  // with no '=' gives an empty array, which callers skip.
	  int iEqual = line.IndexOf('=');
	  if (iEqual < 0)
		return new string[0];
	  return new[] {line.Substring(0, iEqual), line.Substring(iEqual + 1)};
	}
  }
}
