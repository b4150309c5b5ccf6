using System;
using System.Data;
using System.Data.SqlClient;

// A site's data class: stores the names given, then lists all names stored so far.
class Names : ConnStr
{
	static void Main(string[] args)
	{
		Names names = new Names();
		names.ExecuteSQL("CREATE TABLE IF NOT EXISTS names (name TEXT)");
		foreach (string name in args)
		{
			SqlCommand cmd = new SqlCommand("INSERT INTO names (name) VALUES (@name)");
			cmd.Parameters.AddWithValue("@name", name);
			names.ExecuteSQL(cmd);
		}
		foreach (DataRow row in names.FillData("SELECT name FROM names", "names").Tables[0].Rows)
			Console.WriteLine(row["name"]);
	}
}
