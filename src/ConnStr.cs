/*
 * Runs SQL text and stored procedures for subclasses on one shared SqlConnection, built from the
 * "evraRexConn" configuration connection string. Each execute or fill method closes the
 * connection, reopens it, runs its command and closes it again in finally. The one exception is
 * setDataReader, which leaves closing to the reader it returns. Because every call starts with
 * Close, overlapping calls on one instance would close each other's connection.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;

public class ConnStr
{
	// Class to handle all site SQL database connections
	public SqlConnection conn;     // connection object
	public String strconn;    // connection string

	public ConnStr()
	{
		// Throws NullReferenceException on the next line if the configuration has no "evraRexConn"
		// entry.
		ConnectionStringSettings csSettings = ConfigurationManager.ConnectionStrings["evraRexConn"];
		strconn = csSettings.ConnectionString;
		conn = new SqlConnection(strconn);
	}
	public void ExecuteSQL(String sSQL)
	{
		SqlCommand cmd = new SqlCommand(sSQL, conn);

        try
        {
            // Closing first keeps Open from throwing InvalidOperationException when an earlier
            // call, such as an undisposed setDataReader result, left the connection open.
            conn.Close();
            conn.Open();
            cmd.ExecuteNonQuery();
        }
        finally
        {
			conn.Close();
        }
	}
	protected void ExecuteSQL(SqlCommand cmd)
	{
        try
        {
            conn.Close();
            conn.Open();
            // Whatever connection the caller set on cmd is replaced by the shared one.
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            conn.Close();
        }
    }
	protected void ExecuteProcedure(String SPname, SqlCommand cmd)
	{
        try
        {
            conn.Close();
            conn.Open();

            cmd.CommandText = SPname;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Connection = this.conn;
            cmd.ExecuteNonQuery();
        }
        finally
        {
            conn.Close();
        }
    }
	protected void ExecuteProcedure(String SPname, SqlParameter param)
	{
		SqlCommand cmd = new SqlCommand();
        try
        {
            conn.Close();
            conn.Open();

            cmd.CommandText = SPname;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add(param);
            cmd.Connection = this.conn;
            cmd.ExecuteNonQuery();
        }
        finally
        {
            conn.Close();
        }
	}
	protected System.Data.DataSet FillDataSet(System.Data.DataSet dset, string sSQL, string tbl)
	{
		SqlCommand cmd = new SqlCommand(sSQL, conn);
		SqlDataAdapter da = new SqlDataAdapter(cmd);
        try
        {
            // Unlike FillData, this does not open the connection first; Fill opens a closed
            // connection itself and closes it again afterwards.
            da.Fill(dset, tbl);
        }
        finally
        {
           conn.Close();
        }
        return dset;
	}
	protected System.Data.DataSet FillData(string sSQL, string sTable)
	{
		SqlCommand cmd = new SqlCommand(sSQL, conn);
		SqlDataAdapter da = new SqlDataAdapter(cmd);
		System.Data.DataSet dset = new System.Data.DataSet();

        try
        {
            conn.Close();
            conn.Open();
            da.Fill(dset, sTable);
        }
        finally
        {
            conn.Close();
        }
        return (dset);
	}
	protected SqlDataReader setDataReader(String sSQL)
	{
		SqlCommand cmd = new SqlCommand(sSQL, conn);
		conn.Close();
		conn.Open();
		// With CloseConnection, closing the returned reader also closes conn. The caller must
		// close it, or the connection stays open until the next call's Close.
		return (cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
	}
}
