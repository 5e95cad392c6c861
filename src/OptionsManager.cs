/*
 * Holds game options in one INI parser behind a ScriptableObject singleton and offers typed static
 * get and set calls that forward to it. ReadFile loads the stored copy when cloud save has the
 * file. Otherwise it reads the default from streaming assets and stores it. It then decodes the
 * bytes as UTF-8 and hands the text to LoadString, which parses it and refreshes the options
 * panel. Save writes the parser's text back under a fixed name.
 */
using System;
using EvsaLin.Platforms;
using System.IO;
using UnityEngine;
using System.Text;
using Logger = UnityEngine.Debug;

public class OptionsManager : ScriptableObject
{
	private static OptionsManager _instance;
	private readonly INIParser parser = new INIParser();

	private static OptionsManager Instance
	{
		get
		{
			if( !_instance )
			{
				// FindObjectsOfTypeAll also sees loaded instances outside the scene, so an
				// existing manager is reused before a new one is made.
				OptionsManager[] managers = Resources.FindObjectsOfTypeAll<OptionsManager>();
				if( managers != null && managers.Length > 0 )
				{
					_instance = managers[ 0 ];
				}
			}

			if( !_instance )
			{
				_instance = CreateInstance<OptionsManager>();
			}

			return _instance;
		}
	}

	public static void ReadDefaultFile()
	{
		ReadFile( "options.ini" );
	}

	public static void ReadFile( string file )
	{
		string data = string.Empty;

		string filePath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + file;
		Logger.Log( filePath );

		byte[] bytes = null;

		// On the first run the shipped default is copied into the save, so later reads take the
		// stored copy.
		if( !Platform.CloudSave.Exists( file ) )
		{
			bytes = Platform.FileSystem.ReadBytes( filePath );
			GameManager.SaveOptions( file, bytes );
		}
		else
		{
			bytes = GameManager.LoadOptions( file );
		}

		if( bytes != null && bytes.Length > 0 )
		{
			data = new UTF8Encoding().GetString( bytes );
		}

		// Both branches reach LoadString, so the options panel reloads even when no data was
		// found.
		if( !string.IsNullOrEmpty( data ) )
		{
			LoadString( data );
		}
		else
		{
			LoadString( string.Empty );
		}
	}

	public static bool Get( string section, string key, bool def = false )
	{
		return Instance.parser.ReadValue( section, key, def );
	}

	public static string Get( string section, string key, string def = null )
	{
		return Instance.parser.ReadValue( section, key, def );
	}

	public static byte[] Get( string section, string key, byte[] def = null )
	{
		return Instance.parser.ReadValue( section, key, def );
	}

	public static double Get( string section, string key, double def = 0.0 )
	{
		return Instance.parser.ReadValue( section, key, def );
	}

	public static int Get( string section, string key, int def = 0 )
	{
		return Instance.parser.ReadValue( section, key, def );
	}

	public static long Get( string section, string key, long def = 0 )
	{
		return Instance.parser.ReadValue( section, key, def );
	}

	public static DateTime Get( string section, string key, DateTime def = default(DateTime) )
	{
		return Instance.parser.ReadValue( section, key, def );
	}

	public static void Set( string section, string key, bool v )
	{
		Instance.parser.WriteValue( section, key, v );
	}

	public static void Set( string section, string key, string v )
	{
		Instance.parser.WriteValue( section, key, v );
	}

	public static void Set( string section, string key, byte[] v )
	{
		Instance.parser.WriteValue( section, key, v );
	}

	public static void Set( string section, string key, double v )
	{
		Instance.parser.WriteValue( section, key, v );
	}

	public static void Set( string section, string key, int v )
	{
		Instance.parser.WriteValue( section, key, v );
	}

	public static void Set( string section, string key, long v )
	{
		Instance.parser.WriteValue( section, key, v );
	}

	public static void Set( string section, string key, DateTime v )
	{
		Instance.parser.WriteValue( section, key, v );
	}

	public static void Save()
	{
		Instance.parser.Flush();

		string data = Instance.parser.ToString();

		// Empty text is never written, so a stored copy survives when the parser gives nothing.
		// The name is always options.ini, whatever file ReadFile used.
		if( !string.IsNullOrEmpty( data ) )
		{
			byte[] bytes = new UTF8Encoding().GetBytes( data );

			if( bytes != null && bytes.Length > 0 )
			{
				GameManager.SaveOptions( "options.ini", bytes );
			}
		}
	}

	public static string SaveString()
	{
		return Instance.parser.ToString();
	}

	public static void LoadString( string data )
	{
		// OptionsPanel.Load runs only after the parser holds the new text.
		Instance.parser.OpenFromString( data );

		OptionsPanel.Load();
	}
}
