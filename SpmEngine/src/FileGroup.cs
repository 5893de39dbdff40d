/*
 * Models a filegroup as a data space. Its definition is just its name, bracket-quoted or plain as
 * the caller asks.
 */
using System;

namespace SpmEngine
{
    /// <summary>
    /// Представляет файловую группу.
    /// </summary>
    public class FileGroup : DataSpace       
    {
        #region Constructor and destructor

        /// <summary>
        /// Создаёт новый экземпляр файловой группы.
        /// </summary>
        /// <param name="name">Имя файловой группы.</param>
        public FileGroup(string name)
            : base(name)
        {
        }

        #endregion

        #region Methods and Processes

        /// <summary>
        /// Возвращает определение существующей группы.
        /// </summary>
        public override string GetDefinition(bool quoted, string column)
        {
            string definition;
            // quoted picks NameQuoted, for use inside generated scripts, over the raw Name.
            if (quoted)
            {
                definition = NameQuoted;
            }
            else
            {
                definition = Name;
            }

            return definition;
        }

        #endregion

        public override string CreationScript
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override string DropScript
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override string DbType
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }
    }
}
