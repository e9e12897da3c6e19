/*
 * Prints the storage GUIDs and data folders, then the connection string stored for the database
 * named by the second argument. It then stores the first argument as the new connection string,
 * saves each later tag=value argument and prints every stored pair.
 */
using System;
using System.Collections.Generic;
using SMDBSupport;

namespace SMDBExample
{
  public static class Program
  {
	/// <summary>
	/// Show identity and folders, store connection string and tag=value pairs, list what is stored
	/// </summary>
	public static int Main(string[] args)
	{
	  if (args.Length < 2)
	  {
		Console.WriteLine("Usage: example <connection string> <database name> [tag=value ...]");
		return 1;
	  }
	  Console.WriteLine($"AppGuid: {SMInstanceStorage.AppGuid}");
	  Console.WriteLine($"AssemblyGuid: {SMInstanceStorage.AssemblyGuid}");
	  Console.WriteLine($"UserDataFolder: {SMInstanceStorage.UserDataFolder}");
	  Console.WriteLine($"UserRoamingDataFolder: {SMInstanceStorage.UserRoamingDataFolder}");
	  Console.WriteLine($"AllUsersDataFolder: {SMInstanceStorage.AllUsersDataFolder}");
	  // Read before the set below, so it shows what an earlier run left.
	  Console.WriteLine($"Connection at start: {SMInstanceStorage.GetInstanceConnectionString(args[1])}");
	  SMInstanceStorage.SetInstanceConnectionString(args[0], args[1]);
	  for (int i = 2; i < args.Length; i++)
	  {
		// The limit of two keeps later '=' in the value, so "a=b=c" saves tag "a" with value
		// "b=c"; arguments without '=' are skipped.
		string[] asParts = args[i].Split('=', 2);
		if (asParts.Length == 2)
		  SMInstanceStorage.SaveInstanceData(asParts[0], asParts[1]);
	  }
	  foreach (KeyValuePair<string, string> pair in SMInstanceStorage.ReadAllInstanceData())
	  {
		Console.WriteLine($"{pair.Key}={pair.Value}");
	  }
	  return 0;
	}
  }
}
