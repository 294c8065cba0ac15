using System.Collections.Generic;

public class SimpleTar
{
	/// <summary>
	/// Used only when building from a dictionary or when splitting yields nothing; parsed input
	/// supplies its own.
	/// </summary>
	private const string DefaultSeparator = "=|=|=";
	private string separator;
	
	private Dictionary<string, string> files;
	
	private SimpleTar() {}
	
	public SimpleTar(string fileContents)
	{
		ParseFile(fileContents);
	}
	
	public SimpleTar(Dictionary<string, string> files)
	{
		this.files = files;
		separator = DefaultSeparator;
	}
	
	private void ParseFile(string fileContents)
	{
		// compatible with Windows newlines since we're going to run this on PC during testing.
		string[] lines = fileContents.Split(new string[]{"\r\n", "\n"}, System.StringSplitOptions.None);
		files = new Dictionary<string, string>();
		if (lines == null)
		{
			separator = DefaultSeparator;
			return;
		}
		
		string currentFileName = string.Empty;
		string currentFileString = string.Empty;
		for (int i = 0; i < lines.Length; i++)
		{
			string currentLine = lines[i];
			
			// The first line of the input is the separator for the rest.
			if (separator == null)
			{
				separator = currentLine;
				continue;
			}
			
			// A separator line starts a file; the rest of that line is its name, e.g.
			// "=|=|=en.txt" gives "en.txt".
			if (currentLine.StartsWith(separator))
			{
				// We've hit the start of a new file.
				if (!string.IsNullOrEmpty(currentFileName))
				{
					// Finish up the old file.
					files[currentFileName] = currentFileString;
				}
				currentFileString = string.Empty;
				currentFileName = string.Empty;
				
				// A bare separator line gives no name, so lines up to the next separator are
				// dropped.
				if (currentLine.Length > separator.Length)
				{
					// This is after the separator and before the end of the line.
					currentFileName = currentLine.Substring(separator.Length);
				}
			}
			else
			{
				// Each line gets "\n" back, so contents end with a newline and Windows line ends
				// become "\n".
				currentFileString = currentFileString + currentLine + '\n';
			}
		}
		
		// The last file has no closing separator and is saved here.
		if (!string.IsNullOrEmpty(currentFileName))
		{
			// Finish up the last file.
			files[currentFileName] = currentFileString;
		}
		
	}
	
	public string GetFileRepresentation()
	{
		string toReturn = string.Empty;
		toReturn += separator + "\n";
		foreach (KeyValuePair<string, string> pair in files)
		{
			// Output is what ParseFile reads back, though each file gains an extra trailing
			// newline per round trip.
			toReturn += separator + pair.Key + "\n";
			toReturn += pair.Value + "\n";
		}
		
		return toReturn;
	}
	
	public List<string> GetFileNames()
	{
		return new List<string>(files.Keys);
	}
	
	public string GetFile(string fileName)
	{
		string toReturn;
		if (files.TryGetValue(fileName, out toReturn))
		{
			return toReturn;
		}
		
		// Null means no such file; an empty string is a real empty file.
		return null;
	}
}
