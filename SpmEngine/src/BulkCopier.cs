/*
 * Runs a SqlBulkCopy from a generated SELECT into a destination table on a worker thread, which
 * the caller joins at once, so BulkCopyData blocks until the copy ends and returns the Success
 * flag the worker set. Source rows are read through the operator's shared connection, while
 * SqlBulkCopy opens its own connection from the connection string. Progress goes out through
 * RowsCopied. Cancel, called from another thread, sets WasAborted before stopping the command and
 * the worker, so only the cancellation message is reported.
 */
using System;
using System.Data.SqlClient;
using System.Threading;

namespace SpmEngine
{
	using Operators;

	internal class BulkCopier
	{
		SqlCommand cmd;
		public event RowsCopyEventHandler RowsCopied;


		readonly BaseOperator Operator;
		
		long RowsCountForCopy;
		ObjKey Destination;
		string SelectScript;
		bool Success;
		public bool InProcess;
		bool WasAborted;

		Thread threadCopy;

		public BulkCopier(BaseOperator owner)
		{
			this.Operator = owner;
		}

		/// <summary>
		/// Computed columns are left out of the column list. For columns a, b and computed c the
		/// loop builds "a, b, ", and the last two characters are cut to give "SELECT a, b FROM
		/// source".
		/// </summary>
		internal bool BulkCopyData (DbColumnDictionary columns, ObjKey source, ObjKey destination, string where, long overall)
		{	
			string cols = string.Empty;
			for (int i = 0; i < columns.Count; i++)
			{
				DbColumn column = columns[i];
				if (column.ComputedText == null)
				{
					cols += column.NameQuoted + ", ";
				}
			}

			if (cols.Length > 0)
				cols = cols.Remove(cols.Length - 2, 2);
			

			
			SelectScript = string.Format("SELECT {0} FROM {1}", cols, source.FullNameQuoted);
			if (where != null && where.Length > 0)
				SelectScript += " WHERE " + where;
			
			Destination = destination;
			
			RowsCountForCopy = overall;
				
			InProcess = true;
			WasAborted = false;
			threadCopy = new Thread(new ThreadStart(this.BulkCopyData_body));
			threadCopy.Start();
				
			threadCopy.Join();
			InProcess = false;
			return Success;
		}
		private void BulkCopyData_body()
		{		
			Operator.Commands.Add(string.Format("Bulk copy to {0}: {1}", Destination.FullName, SelectScript));

			SqlConnection connection = Operator.Db.Connection;
			string connectionString = Operator.Db.ConnectionString;

			try
			{
				using (SqlBulkCopy copier = new SqlBulkCopy(connectionString, SqlBulkCopyOptions.KeepIdentity
					| SqlBulkCopyOptions.CheckConstraints | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls))
				{
					copier.DestinationTableName = Destination.FullNameQuoted;

					// With overall = 1,000,000, progress fires every 10,000 rows and batches hold
					// 100,000 rows. With an unknown count of 0, notification falls back to every
					// 10,000 rows and BatchSize is 0.
					if (RowsCountForCopy == 0)
						copier.NotifyAfter = 10000;
					else
						copier.NotifyAfter = (int)(RowsCountForCopy / 100);

					copier.BatchSize = (int)(RowsCountForCopy / 10);
			
					copier.SqlRowsCopied += new SqlRowsCopiedEventHandler(copier_SqlRowsCopied);
					
					cmd = new SqlCommand(SelectScript, connection);
					// A timeout of 0 means no limit, so a long copy is not cut off.
					cmd.CommandTimeout = 0;
					copier.BulkCopyTimeout = 0;
					using (SqlDataReader reader = cmd.ExecuteReader())
					{	
						copier.WriteToServer(reader);
					}
				}
				Success = true;
			}
			catch (Exception ex)
			{
				// this bag arises when a SqlConnection was aborted in other thread
				// therefore we can't process the error message

				// Any other exception, such as a column mismatch, fails the copy too, since an
				// exception left on this thread would end the program.
				if (!this.WasAborted) 
					Operator.OnFailed(ex is SqlException ? new SqlErrorInfo((SqlException)ex, string.Empty) : new SqlErrorInfo(ex.Message));

				Success = false;
			}

		}
		private void copier_SqlRowsCopied(object sender, SqlRowsCopiedEventArgs e)
		{
			if (RowsCopied != null)
			{
				SqlBulkCopy copier = sender as SqlBulkCopy;
				int notifyAfter = copier != null?copier.NotifyAfter:0;
				
				RowsCopied(this, new RowsCopyEventArgs(e.RowsCopied, RowsCountForCopy, notifyAfter));
			}
		}

		/// <summary>
		/// WasAborted is set first so the worker's catch stays silent when the command is cancelled
		/// or the thread aborted. Join waits for the worker to end before the single cancellation
		/// failure is raised and the flags are reset.
		/// </summary>
		internal void Cancel()
		{
			WasAborted = true;

			if (cmd != null)
				cmd.Cancel();

			if (threadCopy != null)
			{
				threadCopy.Abort();
				threadCopy.Join();
				Operator.OnFailed(new SqlErrorInfo("The partitioning process was cancelled."));
			}

			InProcess = false;
			Success = false;
		}
		
	}
}
