/*
 * Tests the inherited ConnStr helpers against a live database. Tests that write create their
 * tables if absent and then empty them, so a rerun starts from the same rows. One() reads a single
 * value back through FillData. Some tests also check that conn is closed once a call ends.
 */
using System.Data;
using System.Data.SqlClient;
using Xunit;

public class ConnStrTests : ConnStr
{
	/// <summary>
	/// Returns row 0, column 0 of table "t" as text, and throws if the query returns no rows.
	/// </summary>
	string One(string sql) => FillData(sql, "t").Tables["t"].Rows[0][0].ToString();

	[Fact]
	public void ExecuteSQLRunsStatementsAndCommands()
	{
		ExecuteSQL("CREATE TABLE IF NOT EXISTS t1 (s TEXT)");
		ExecuteSQL("DELETE FROM t1");
		SqlCommand cmd = new SqlCommand("INSERT INTO t1 VALUES (@s)");
		cmd.Parameters.AddWithValue("@s", "it's");
		ExecuteSQL(cmd);
		// COUNT(*) || s joins the row count to the stored text, so "1it's" proves that exactly one
		// row was stored with its apostrophe intact.
		Assert.Equal("1it's", One("SELECT COUNT(*) || s FROM t1"));
	}

	[Fact]
	public void ExecuteProcedureRunsAProcedure()
	{
		ExecuteSQL("CREATE TABLE IF NOT EXISTS t2 (s TEXT, x REAL)");
		ExecuteSQL("DELETE FROM t2");
		ExecuteSQL("CREATE VIEW IF NOT EXISTS p2 AS SELECT * FROM t2");
		ExecuteSQL("CREATE TRIGGER IF NOT EXISTS p2i INSTEAD OF INSERT ON p2 BEGIN INSERT INTO t2 VALUES (NEW.s, NEW.x); END");
		SqlCommand cmd = new SqlCommand();
		cmd.Parameters.AddWithValue("@s", "a");
		cmd.Parameters.AddWithValue("@x", 2.5);
		ExecuteProcedure("p2", cmd);
		ExecuteProcedure("p2", new SqlParameter("@x", 3));
		// Expects "a" from the first call's s, and 2.5 + 3 = 5.5 summed over both calls.
		Assert.Equal("a5.5", One("SELECT MAX(s) || SUM(x) FROM t2"));
	}

	[Fact]
	public void FillDataSetAndFillDataFillDataSets()
	{
		DataSet dset = new DataSet();
		FillDataSet(dset, "SELECT 'b'", "t");
		Assert.Equal("b", dset.Tables["t"].Rows[0][0]);
		Assert.Equal("1", One("SELECT 1"));
	}

	[Fact]
	public void SetDataReaderReadsRows()
	{
		SqlDataReader reader = setDataReader("SELECT 'c'");
		Assert.True(reader.Read());
		Assert.Equal("c", reader[0]);
		reader.Close();
		Assert.Equal(ConnectionState.Closed, conn.State);
	}

	[Fact]
	public void RefusedStatementThrows()
	{
		// After the refused query, conn must be closed and a new query must still succeed.
		Assert.Contains("missing", Assert.Throws<SqlException>(() => ExecuteSQL("SELECT * FROM missing")).Message);
		Assert.Equal(ConnectionState.Closed, conn.State);
		Assert.Equal("1", One("SELECT 1"));
	}
}
