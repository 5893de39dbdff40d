/*
 * Checks how DbColumn maps catalog type names to SqlDataType and declared lengths, how Definition
 * builds a column's text in CREATE TABLE, and when IsParametersEqual treats two columns as the
 * same partition parameter.
 */
using Xunit;

namespace SpmEngine.Tests
{
    public class ColumnTests
    {
        [Fact]
        public void CatalogTypeNamesMapToSqlTypesAndDeclaredLengths()
        {
            // The four-argument form takes max_length in bytes, so CharLength halves 80 to 40 for
            // nvarchar.
            DbColumn name = new DbColumn("name", "nvarchar", "nvarchar", 80);
            Assert.Equal(SqlDataType.NVarChar, name.SqlType);
            Assert.Equal("nvarchar(40)", name.ParameterToString(false));
            // An alias type keeps its own name in TypeName, while SqlType comes from the base type
            // bit.
            Assert.Equal(SqlDataType.Bit, new DbColumn("flag", "Flag", "bit", 1).SqlType);
            Assert.Equal(SqlDataType.SqlVariant, new DbColumn("v", "sql_variant", 8016).SqlType);
            // TypeOf finds no SqlDataType whose TypeToString name is datetime2, so it falls
            // through to Unknown.
            Assert.Equal(SqlDataType.Unknown, new DbColumn("d", "datetime2", 8).SqlType);
        }

        [Fact]
        public void DefinitionsAreColumnTextOfCreateTable()
        {
            // This form stores the length as given; decimal ignores it and writes precision and
            // scale instead.
            DbColumn amount = new DbColumn("amount", SqlDataType.Decimal, 9);
            amount.Precision = 18;
            amount.Scale = 2;
            amount.Nullable = true;
            Assert.Equal("[amount] [decimal](18, 2) NULL", amount.Definition);

            // An alias type gets no size text, and Nullable defaults to false.
            Assert.Equal("[flag] [Flag] NOT NULL", new DbColumn("flag", "Flag", "bit", 1).Definition);

            DbColumn note = new DbColumn("note", "varchar", "varchar", -1);
            note.Nullable = true;
            Assert.Equal("[note] [varchar](max) NULL", note.Definition);

            DbColumn guid = new DbColumn("g", "uniqueidentifier", 16);
            guid.RowGuidCol = true;
            Assert.Equal("[g] [uniqueidentifier] ROWGUIDCOL NOT NULL", guid.Definition);

            DbColumn doc = new DbColumn("doc", "xml", -1);
            doc.Nullable = true;
            doc.SetXmlSchema(true, "[dbo].[Orders]");
            Assert.Equal("[doc] [xml](DOCUMENT [dbo].[Orders]) NULL", doc.Definition);

            // A computed column writes AS and its text in place of the type, and NOT NULL appears
            // only after PERSISTED.
            DbColumn total = new DbColumn("total", "int", 4);
            total.ComputedText = "([a]+[b])";
            total.Persisted = true;
            Assert.Equal("[total] AS ([a]+[b]) PERSISTED NOT NULL", total.Definition);
        }

        [Fact]
        public void ParametersEqualOnlyWithSameTypeAndSize()
        {
            // Length counts for char, and a different SqlType fails even when the lengths are
            // equal.
            DbColumn column = new DbColumn("code", "char", "char", 10);
            Assert.True(column.IsParametersEqual(new DbColumn(string.Empty, SqlDataType.Char, 10)));
            Assert.False(column.IsParametersEqual(new DbColumn(string.Empty, SqlDataType.Char, 12)));
            Assert.False(column.IsParametersEqual(new DbColumn(string.Empty, SqlDataType.VarChar, 10)));
        }
    }
}
