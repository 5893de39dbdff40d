/*
 * Overrides metadata loading with a fixed in-memory model built without any connection, through
 * the base parameterless constructor, which creates no adapter. RetrieveInfo builds three integer
 * partition functions with 30 bounds each, builds three schemes mapped entirely to PRIMARY, and
 * adds four tables partitioned on an id column. It always returns true.
 */
namespace SpmEngine.Tests
{
	/// <summary>
	/// stub database for test inherits the original database class
	/// </summary>
	public class StubDatabase: Database
	{
		/// <summary>
		/// stub database just creates database entities itself.
		/// no real database operations are used
		/// </summary>
		public StubDatabase()
		{
		}
		
		public override bool RetrieveInfo()
		{
			this.Tables.Clear();
			this.Schemes.Clear();
			this.Functions.Clear();
			int i,j;
			
			//************************************************************
			//<Create partition functions/>
			//************************************************************
			PartitionScheme ps;
			PartitionFunction pf;
			DbTable table;
                
			for (j=0; j<3; ++j)
			{
				// Because Functions was just cleared, GetFreeName hands out PartitionFunction1, 2
				// and 3 in turn, and the scheme loop looks up exactly those names.
				pf = new PartitionFunction(this.GetDefaultName(typeof(PartitionFunction)), 
					BoundarySide.Left, 
					new DbColumn("", SqlDataType.Int, 0)
					);
				// Bounds are 0, 10, up to 290.
				for (i=0; i<30; ++i)
					pf.Bounds.AddBound(10*i);
				Functions.Add(pf);
			}

			for (j=0; j<3; ++j)
			{
				// Adding j to character code 88 gives the letters X, Y and Z, matching the scheme
				// names looked up below.
				ps = new PartitionScheme(
					"Схема " + (char)(88 + j), 
					Functions["PartitionFunction" + (j + 1)]);

				ps.AllToFilegroup("PRIMARY");
				Schemes.Add(ps);
			}

			// создание таблиц
			table = new DbTable("Production", 
				"TransactionHistory", 
				Schemes["Схема X"]);
			// AddColumn returns the new column, so it becomes the partitioning column directly.
			table.PartitioningColumn = table.AddColumn("id", 
				SqlDataType.Int, 
				0,
				false);
			Tables.Add(table);

			table = new DbTable("Production", 
				"TransactionHistoryArchive", 
				Schemes["Схема X"]);
			table.PartitioningColumn = table.AddColumn("id", 
				SqlDataType.Int, 
				0,
				false);
			Tables.Add(table);

			table = new DbTable("HumanResources", 
				"Employee", 
				Schemes["Схема X"]);
			table.PartitioningColumn = table.AddColumn("id", 
				SqlDataType.Int, 
				0,
				false);
			Tables.Add(table);

			table = new DbTable("Person", 
				"Contact", 
				Schemes["Схема Z"]);
			table.PartitioningColumn = table.AddColumn("id", 
				SqlDataType.Int, 
				0,
				false);
			Tables.Add(table);
			return true;
		}
	}
}
