/*
 * Runs SQL through the DAL: one test builds table n and checks rows-affected counts, another
 * reuses that table by calling it first, and two more check result-table naming and error
 * propagation.
 */
using System.Data.SqlClient;
using SystemDAL;
using Xunit;

public class DALTests
{
    readonly DAL dal = new DAL();

    int Run(string sql, params SqlParameter[] parameters) => dal.ExecuteNonQuery(sql, parameters);

    [Fact]
    public void ExecuteNonQueryGivesRowsAffected()
    {
        Run("DROP TABLE IF EXISTS n");
        Assert.Equal(-1, Run("CREATE TABLE n (id int, name nvarchar(9))"));
        // Passed as a parameter, the semicolon and quote are stored as plain text.
        Assert.Equal(1, Run("INSERT INTO n VALUES (@id, @name)", new SqlParameter("@id", 2), new SqlParameter("@name", "b;'")));
        Run("INSERT INTO n VALUES (3, 'c'), (4, 'd')");
        // Only rows 3 and 4 match id > 2, so 2; row 2 stays for the next test.
        Assert.Equal(2, Run("UPDATE n SET id = id + 1 WHERE id > 2"));
    }

    [Fact]
    public void ExecuteDataSetGivesMatchingRowsInTableS()
    {
        // Rebuilds n so exactly one row has id 2.
        ExecuteNonQueryGivesRowsAffected();
        var rows = dal.ExecuteDataSet("SELECT name FROM n WHERE id = @id", new[] { new SqlParameter("@id", 2) }).Tables["s"].Rows;
        Assert.Single(rows);
        Assert.Equal("b;'", rows[0]["name"]);
    }

    [Fact]
    public void ExecuteDataSetSqlGivesEachResultSetInTurn()
    {
        var ds = dal.ExecuteDataSetSql("SELECT 1 AS a; SELECT 'x' AS b");
        Assert.Equal(1L, ds.Tables["s"].Rows[0]["a"]);
        // The second result set lands in a table named s1.
        Assert.Equal("x", ds.Tables["s1"].Rows[0]["b"]);
    }

    [Fact]
    public void RejectedStatementReachesCallerAsSqlException()
    {
        Assert.Throws<SqlException>(() => dal.ExecuteDataSetSql("SELECT * FROM missing"));
    }
}
