using SpmEngine;
using System;
using System.Windows.Forms;

namespace SpmGuiExe {
    /// <summary>
    /// Среда SPM
    /// </summary>
    internal class SpmEnvironment {
        // Индексы для дерева объектов вверху слева
        private const int SCHEMES_INDEX = 0,
                          TABLES_INDEX = 1,
                          FUNCS_INDEX = 2;

        /// <summary>
        /// Менеджер состояний окна, хранит текущее состояние, и производит различные действия, связанные с этим
        /// </summary>
        public UiStateChanger StateChanger;

        // Инструмент для загрузки и сохранения опций приложения
        private readonly OptionsLoader optionsLoader; 

        // База данных        
        internal Database Db;  

        // Главная форма приложения
        public readonly  MainForm P;  

        internal ViewStack ViewStack;


        /// <summary>
        /// True only while ViewNext or ViewPrevious changes the selection.
        /// </summary>
        private bool bNowViewNavigated; // Флаг сигнализирующий, о том, что происходит навигация между последними просмотренными объектами


        /// <summary>
        /// Порождать ли событие, при выборе объекта в дереве объектов,
        /// используется при исключительных случаях, а обычно всегда true
        /// </summary>
        public bool RaiseAfterSelect = true;


        /// <summary>
        /// Создать экземпляр менеджера
        /// </summary>
        /// <param name="mainForm">Ссылка на главную форму приложения SPM</param>
        public SpmEnvironment(MainForm mainForm) {
            P = mainForm;
            ViewStack = new ViewStack();

            optionsLoader = new OptionsLoader();

            StateChanger = new UiStateChanger(mainForm, this);
        }


        /// <summary>
        /// Создать подключение
        /// </summary>
        public void Connect() {
            ConnectForm cf = new ConnectForm();
            // Если форма была отменена, то выходим
            if (cf.ShowDialog() != DialogResult.OK)
                return;

            ConnectInfo ci = cf.GetInfo();

            connect_body(ci);
        }

        // Тело метода Connect
        private void connect_body(ConnectInfo ci) {
            // Класс для работы с Базой Данных
            Db = new Database(ci);

            // Пробуем подключиться
            SqlErrorInfo sei = Db.Open();
            
            // Не получилось подключиться
            if (sei != null) {
                SqlErrorForm.Show(P, sei, string.Empty);
                StateChanger.State = UiState.DisConnected;
                return;
            }
            ConnectForm.SaveServer(ci);

            // Получаем необходимую информацию
            if (!Db.RetrieveInfo()) {
                SqlErrorForm.Show(P, Db.SqlError, "There was an error while retrieving data from the database");
                // Если по какой-то причине не получилось считать данные из базы (например, закрыли), 
                // то необходимо отключиться 
                StateChanger.State = UiState.DisConnected; 
                return;
            }

            DisplayTree();  // Вывод дерева на экран

            // The status bar shows the server, the user with the session SPID, and the database.
            // Each one also appears in a tooltip.
            P.sbServer.Text = ci.Server;
            P.sbServer.ToolTipText = "Server Name: " + P.sbServer.Text;

            P.sbUser.Text = string.Format("{0} ({1})", Db.SystemUser, Db.SPID);
            P.sbUser.ToolTipText = "User Name (SPID): " + P.sbUser.Text;

            P.sbDatabase.Text = ci.Database;
            P.sbDatabase.ToolTipText = "Database Name: " + P.sbDatabase.Text;

            // A new connection can point to another database, so the view history of the previous
            // one is discarded.
            ViewStack.Reset();

            // Clear the property box and the diagram so nothing from the previous connection stays
            // on screen.
            P.boxObjects.SelectedObject = null;
            P.Diagrammatizer.SetObject(null, Db);

            // Перешли в состояние "Подключенно"
            StateChanger.State = UiState.Connected;

            P.ShowTabPanel(null);
        }

        /// <summary>
        /// Отключиться от базы данных
        /// </summary>
        public void Disconnect() {
            Db.Close();
            // Перешли в состояние "Отключенно"
            StateChanger.State = UiState.DisConnected;
        }

        /// <summary>
        /// Обновить дерево объектов
        /// </summary>
        public void Refresh() {
            // Запоминаем объекты, для того чтобы потом востановить выделение в дереве
            TopDbObject topObj = P.boxObjects.SelectedObject;
            // The diagram's selection type and index are captured before RetrieveInfo, because the
            // refresh replaces every object and the diagram loses its selection.
            DiagSelType type = P.Diagrammatizer.SelectedObjectType;
            int selIndex = P.Diagrammatizer.SelectedObjectIndex;

            // Обновляем информацию
           if (!Db.RetrieveInfo()) {
               SqlErrorForm.Show(P, Db.SqlError, "There was an error while updating the project");
               StateChanger.State = UiState.DisConnected; 
               return;
            }

            // Получаем объекты из дерева, в текущей сессии
            topObj = Db.FindObject(topObj);

            // Suppress the tree's selection handler while the tree is rebuilt and cleared, so it
            // does not react to nodes that belong to the previous load. It is switched back on
            // before ShowDbObject below, so reselecting the remembered object works as usual.
            RaiseAfterSelect = false;  // Приостонавливаем обработчик выделения объектов из дерева

            DisplayTree();  // Пересоздаем дерево заново

            P.boxObjects.SelectedObject = null;

            RaiseAfterSelect = true;  // Возобновляем обработчик выделения

            P.handlers.ShowDbObject(topObj); // Пытаемся выделить последний "выделенный" до этого объект


            // В случае если до обновления дерева был выделен раздел, выделяем снова его
            if (type == DiagSelType.Partition) {
                // Only a partition selection is restored, and only by its row position. A selected
                // boundary is not reselected after a refresh.
                P.listPartitions.CurrentRow = selIndex;
            }
        }

        /// <summary>
        /// Добавить функцию секционирования
        /// </summary>
        public void AddPartitionFunction() {
            using (AddPartitionFunctionForm apff = new AddPartitionFunctionForm(Db)) {

                if (apff.ShowDialog() != DialogResult.OK)
                    return;

                PartitionFunction func = apff.GetFunction();

                // Выполняем создание новой функции секционирования в базе данных
                SqlErrorInfo sei = Db.ExecuteScriptNonQuery(func.CreationScript);
                if (sei != null) {
                    SqlErrorForm.Show(P, sei, string.Empty);
                    return;
                }
                else {
                    // Refresh reloads the dictionaries, so the new function can be looked up by
                    // name and selected.
                    Refresh();  // Обновляем информацию
                    // Выделяем созданную функцию
                    P.handlers.ShowDbObject(Db.Functions[func.Name]);
                }
            }
        }

        /// <summary>
        /// Добавить схему секционирования
        /// </summary>
        public void AddPartitionScheme() {
            using (AddPartitionSchemeForm apsf = new AddPartitionSchemeForm(Db)) {

                if (apsf.ShowDialog() != DialogResult.OK)
                    return;

                PartitionScheme scheme = apsf.GetScheme();

                // Выполняем создание схемы секционирования в базе данных
                SqlErrorInfo sei = Db.ExecuteScriptNonQuery(scheme.CreationScript);
                if (sei != null) {
                    SqlErrorForm.Show(P, sei, string.Empty);
                    return;
                } else {
                    // The same applies to the new scheme: it is found by name only after Refresh.
                    Refresh();  // Обновляем информацию
                    // Выделяем созданную схему
                    P.handlers.ShowDbObject(Db.Schemes[scheme.Name]);
                }
            }
        }

        /// <summary>
        /// Отобразить дерево объектов
        /// </summary>
        private void DisplayTree() {
            // Schemes are added as root nodes. Partitioned tables are then attached under their
            // scheme, and functions are added on their own. Schemes must come first, because each
            // table is added with its scheme as the parent.
            P.boxObjects.Initialize(this);

            foreach (PartitionScheme scheme in Db.Schemes.Values) {
                P.boxObjects.AddObject(null, scheme, true, SCHEMES_INDEX);
            }

            foreach (DbTable table in Db.Tables.Values) {
                // Non-partitioned tables never appear in the tree.
                if (table.Partitioned) {
                    P.boxObjects.AddObject(table.PartitionScheme, table,
                        false, TABLES_INDEX);
                }
            }

            foreach (PartitionFunction func in Db.Functions.Values) {
                P.boxObjects.AddObject(null, func, false, FUNCS_INDEX);
            }

            P.boxObjects.ApplyChanges();
        }


        /// <summary>
        /// Перейти на следующий выбранный объект (т.е. к тому объекту, который был выбран
        /// после текущего, до перехода на короткий обратный)
        /// </summary>
        public void ViewNext() {
            if (ViewStack.MoveForward()) {
                // Hold the flag for the duration of the selection change. The selection handler
                // then reaches AddViewToStack, which ignores the change, so moving back or forward
                // is not recorded again as a new view.
                bNowViewNavigated = true;
                P.handlers.ShowDbObject(ViewStack.Current);
                bNowViewNavigated = false;
            }
        }

        /// <summary>
        /// Перейти на предыдущий выбранный объект
        /// </summary>
        public void ViewPrevious() {
            if (ViewStack.MoveBack()) {
                bNowViewNavigated = true;
                P.handlers.ShowDbObject(ViewStack.Current);
                bNowViewNavigated = false;
            }
        }

        /// <summary>
        /// Добавить объект к стеку просмотренных до этого объектов
        /// </summary>
        /// <param name="obj">Добавляемый(до-, пере-) просмотренный объект</param>
        public void AddViewToStack(TopDbObject obj) {
            // The selection was caused by ViewNext or ViewPrevious, so the history is left as it
            // is.
            if (bNowViewNavigated)
                return;

            ViewStack.Add(obj);
        }

        public void LoadOptions() {
            optionsLoader.Load();

            // PseudoRight is always reset to false after loading, whatever value was saved.
            EnvOptions.Inst.PseudoRight = false;
        }

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        public void SaveOptions() {
            optionsLoader.Save();
        }

        /// <summary>
        /// Отобразить границы секционирования функции секционирования
        /// </summary>
        /// <param name="function">Функция секционирования</param>
        public void DisplayBounds(PartitionFunction function) {
            TeldeRix.yoGrid grid = P.listBounds;

            grid.Clear();
            grid.EndInit();

            for (int i = 0; i < function.Bounds.Count; i++) {
                // Rows are numbered from 1, matching SQL Server partition numbers. For example,
                // the first bound goes on row 1.
                grid.AddRow(i + 1, GenOptions.Inst.ValueToString(function.Bounds[i],
                    function.Parameter.SqlType, FormatType.Display));
            }

            // -1 leaves the freshly filled grid with no selected row.
            grid.CurrentRow = -1;

            grid.Invalidate();
        }

        public void DisplayFuncRanges(PartitionFunction function) {
            TeldeRix.yoGrid grid = P.listFuncRanges;

            StringCollection ranges = function.GetRanges();
            grid.Clear();
            grid.EndInit();

            for (int i = 0; i < ranges.Count; i++) {
                grid.AddRow(i + 1, ranges[i]);
            }

            grid.CurrentRow = -1;

            grid.Invalidate();
        }

        /// <summary>
        /// Отобразить разделы схемы секционирования
        /// </summary>
        /// <param name="scheme">Схема секционирования</param>
        public void DisplaySchemeRanges(PartitionScheme scheme) {
            TeldeRix.yoGrid grid = P.listPartitions;

            StringCollection ranges = scheme.Function.GetRanges();
            grid.Clear();
            grid.EndInit();

            for (int i = 0; i < ranges.Count; i++) {
                grid.AddRow(i + 1, ranges[i], scheme.Filegroups[i]);
            }

            grid.CurrentRow = -1;
            grid.Invalidate();
        }

        /// <summary>
        /// Отобразить столбцы таблицы
        /// </summary>
        /// <param name="table">Таблица</param>
        public void DisplayTableColumns(DbTable table) {
            TeldeRix.yoGrid grid = P.listTableColumns;

            grid.Clear();
            grid.EndInit();

            DbIndex pki = table.PrimaryKeyConstraint;

            for (int i = 0; i < table.Columns.Count; i++) {
                DbColumn col = table.Columns[i];

                grid.AddRow(string.Empty, col.Name, col.ParameterToString(false), 
                    col.Nullable ? "null" : "not null", col.DefaultText);
                
                // Устанавливаем в ячейку иконку
                int imageIndex;
                // Columns in the primary key get image 5. Every other column gets image 4.
                if (pki != null && pki.ContainsColumn(col.Name, true) ) 
                    imageIndex = 5;
                else if (col.Nullable)
                    imageIndex = 4;
                else 
                    imageIndex = 4;

                grid[i, 0].ImageIndex = imageIndex;
            }

            grid.CurrentRow = -1;

            grid.Invalidate();
        }

        /// <summary>
        /// Отобразить индексы таблицы
        /// </summary>
        /// <param name="table">Таблица</param>
        public void DisplayTableIndexes(DbTable table) {
            TeldeRix.yoGrid grid = P.listTableIndexes;

            grid.Clear();
            grid.EndInit();

            for (int i = 0; i < table.Indexes.Count; i++) {
                DbIndex index = table.Indexes[i];

                grid.AddRow(index.Name, index.ColumnsToString(false, false),
                    index.Definition, index.Space.Name);
            }
            
            grid.CurrentRow = -1;

            grid.Invalidate();
        }

        /// <summary>
        /// Отобразить разделы таблицы
        /// </summary>
        /// <param name="table">Таблица</param>
        public void DisplayTablePartitions(DbTable table) {
            TeldeRix.yoGrid grid = P.listPartitions;

            grid.Clear();
            grid.EndInit();

            if (table.Partitions == null) 
                return;

            PartitionScheme scheme = table.PartitionScheme;
            StringCollection ranges = scheme.Function.GetRanges();

            for (int i = 0; i < table.Partitions.Count; i++) {
                PartitionInfo part = table.Partitions[i];

                // A table can report more partitions than the function yields range strings. Any
                // extra rows get an empty range. Filegroups is still indexed by i, which assumes
                // the scheme lists a filegroup for every partition.
                string range = i < ranges.Count ? ranges[i] : string.Empty;

                grid.AddRow(i + 1, range, scheme.Filegroups[i]);
            }

            grid.CurrentRow = -1;

            grid.Invalidate();
        }

        /// <summary>
        /// Удалить объект из базы данных
        /// </summary>
        public void DeleteObject() {
            TopDbObject topObj = P.boxObjects.SelectedObject;

            if (topObj == null)
                return;

            TopDbObject relObj = null;

            // Выясняем основной объект для удаляемого
            if (topObj is PartitionFunction) {
                // A function that is still used by a scheme, or a scheme that is still used by a
                // table, cannot be dropped. Only the first dependent object found is reported.
                foreach (PartitionScheme scheme in Db.Schemes.Values) {
                    if (scheme.Function == topObj) {
                        relObj = scheme;
                        break;
                    }
                }
            } else if (topObj is PartitionScheme) {
                foreach (DbTable tab in Db.Tables.Values) {
                    if (tab.Space == topObj) {
                        relObj = tab;
                        break;
                    }
                }
            }

            // Нельзя удалить - есть связи
            if (relObj != null) {
                string msg = "Cannot remove the {0} {1} потому что он используется {2} {3}.";

                msg = string.Format(msg, topObj.FullName, topObj.DbType,
                    relObj.FullName, relObj.DbType);

                MessageBox.Show(P, msg, ApplicationInfo.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // Выходим, так как удаление невозможно
                return;
            }

            // Выдаем стандартное сообщение о том, что объект будет удален из базы данных
            string message = "Are you sure you want to remove the " + topObj.FullName +" table?";

            // Button2 (No) is the default, so pressing Enter does not drop the object.
            if (MessageBox.Show(message, ApplicationInfo.ProductName, 
                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;

            // Выполняем удаление объекта из базы данных
            SqlErrorInfo sei = Db.ExecuteScriptNonQuery(topObj.DropScript);

            if (sei != null) {
                // The object's creation script is shown next to the error, so its definition is
                // still visible if the drop went wrong.
                SqlErrorForm.Show(P, sei, topObj.CreationScript);
                return;
            }

            // Обновляем дерево объектов
           Refresh();
        }


        /// <summary>
        /// Осуществить SWITCH OFF  раздела секционированной таблицы
        /// </summary>
        /// <param name="partitionID">Идентификатор раздела</param>
        public void PartitionSwitchOff(int partitionID) {
            DbTable table = P.boxObjects.SelectedObject as DbTable;

            using (SwitchOffForm sof = new SwitchOffForm(Db, table, partitionID)) {
                if (sof.ShowDialog() != DialogResult.OK)
                    return;

                Refresh();
                // After Refresh the old table instance is stale. FindObject returns the instance
                // from the new load, or null if the table is gone. The table is shown only if it
                // still exists and is still partitioned.
                table = Db.FindObject(table) as DbTable;

                if (table != null && table.Partitioned)
                    P.handlers.ShowDbObject(table);
            }
        }

        /// <summary>
        /// Осуществить SWITCH IN в раздел секционированной таблицы
        /// </summary>
        public void PartitionSwitchIn(int partitionID) {
            DbTable table = P.boxObjects.SelectedObject as DbTable;
            // Switch-in works only on a selected table.
            if (table == null) return;

            // Row counts are reloaded before the switch-in form opens, so the form works from
            // current partition sizes.
            SqlErrorInfo sei = Db.GetRowsCount();
            if (sei != null) {
                SqlErrorForm.Show(P, sei, table.CreationScript);
                return;
            }

            // Пробуем осуществить SWITCH IN
            using (SwitchOnForm sif = new SwitchOnForm(Db, table, partitionID)) {
                var answer = sif.ShowDialog();

                // This is checked before the dialog result. A staging table requested from the
                // switch-in form is therefore offered even when the form itself was not confirmed
                // with OK.
                if (sif.NeedStagingTable) {
                    CreateStagingTable(sif.PartitionID);
                }

                // Отмена
                if (answer != DialogResult.OK) {
                    return;
                }
                Refresh();
            }
        }


        /// <summary>
        /// Создать временную таблицу
        /// </summary>
        public bool CreateStagingTable(int partitionID) {
            DbTable table = P.boxObjects.SelectedObject as DbTable;

            // Without a selected table no staging table is created, and the method reports false.
            if (table == null)
                return false;

            // Пробуем создать временную таблицу для данной секционированной таблицы
            using (StagingTableForm sif = new StagingTableForm(Db, table, partitionID)) {
                // Если форма была отменена, то выходим
                if (sif.ShowDialog() != DialogResult.OK)
                    return false;
            }

            Refresh();  // Обновляем информацию

            return true;
        }

        /// <summary>
        /// Перенести хранимое значение секционированной таблицы,
        /// объекта секционирования в другую файловую группу
        /// </summary>
        public void ChangeFileGroup() {
            TopDbObject topObj = P.boxObjects.SelectedObject;
            // Only a selected table or scheme can have its partitions moved. Any other selection
            // returns without action.
            if (topObj == null) return;

            PartitionScheme scheme;
            if (topObj is DbTable)
                scheme = (topObj as DbTable).PartitionScheme;
            else if (topObj is PartitionScheme)
                scheme = topObj as PartitionScheme;
            else
                return;

            // Moving to another filegroup works per partition, so a partition must be selected in
            // the diagram.
            if (P.Diagrammatizer.SelectedObjectType != DiagSelType.Partition)
                return;

            using (ChangeFgForm cff = new ChangeFgForm(Db, scheme,
                P.Diagrammatizer.SelectedObjectIndex)) {

                // Если отменено, то выходим
                if (cff.ShowDialog() != DialogResult.OK)
                    return;

                Refresh();  // Обновляем информацию

                // Выделяем соответствующий секционирования объект
                if (topObj is DbTable) {
                    // Refresh rebuilt the dictionaries, so the object is looked up again by its
                    // full name to get the fresh instance for the diagram.
                    topObj = Db.Tables[topObj.FullName];
                } else if (topObj is PartitionScheme) {
                    topObj = Db.Schemes[topObj.FullName];
                }

                P.Diagrammatizer.SetObject(topObj, Db);
            }
        }

        /// <summary>
        /// Разбить диапазон секционированной таблицы
        /// </summary>
        public void SplitRange() {
            TopDbObject topObj = P.boxObjects.SelectedObject;
            // Split needs a selected object in the tree in addition to a selected partition.
            if (topObj == null) return;

            // Работает только в том случае если выделен раздел
            if(P.Diagrammatizer.SelectedObjectType != DiagSelType.Partition)
                return;

            // Открываем форму для разбиения диапазона
            using (SplitRangeForm srf = new SplitRangeForm(Db, topObj,
                P.Diagrammatizer.SelectedObjectIndex)) {

                // Если отменено, то выходим
                if (srf.ShowDialog() != DialogResult.OK)
                    return;

                Refresh();  // Обновляем информацию

                // Отображаем обновленный объект
                topObj = Db.FindObject(topObj);
                if (topObj != null) {
                    // After a split the refreshed table may no longer count as partitioned. In
                    // that case it is not shown.
                    if (topObj is DbTable && !(topObj as DbTable).Partitioned) 
                        return;

                    P.handlers.ShowDbObject(topObj);
                }
            }
        }

        /// <summary>
        /// Удалить границу секционированной таблицы
        /// </summary>
        public void DropBoundary() {
            TopDbObject topObj = P.boxObjects.SelectedObject;
            // Dropping a boundary needs a selected object and a selected boundary.
            if (topObj == null) return;

            // Работает только в том случае если выделена граница
            if (P.Diagrammatizer.SelectedObjectType != DiagSelType.Bound)
                return;

            // Открываем форму для удаления границы
            using (DropBoundForm dbf = new DropBoundForm(Db, topObj,
                P.Diagrammatizer.SelectedObjectIndex)) {

                    // Если отменено, то выходим
                    if (dbf.ShowDialog() != DialogResult.OK)
                        return;

                    Refresh();  // Обновляем информацию

                    // Отображаем обновленный объект
                    topObj = Db.FindObject(topObj);
                    // The object is looked up again after the refresh, because the boundary change
                    // replaced the loaded instances.
                    P.handlers.ShowDbObject(topObj);
                }
        }

        /// <summary>
        /// Секционировать таблицу
        /// </summary>
        public void PartitionTable() {
            // Открываем форму для секционирования таблицы
            using (PartitionForm pf = new PartitionForm(Db)) {

                // По возможности, продолжение работы сразу после создания
                // секционированной таблицы
                DialogResult answer = pf.ShowDialog();

                // Any result other than Cancel counts as done and refreshes the tree, so the form
                // can report success in more than one way.
                if (answer != DialogResult.Cancel) {
                    Refresh();  // Обновляем информацию

                    // Выделяем созданную таблицу
                    DbTable table = Db.FindObject(pf.Table) as DbTable;
                    if (table != null && table.Partitioned) {
                        P.handlers.ShowDbObject(table);
                    }
                }
            }
        }
		
		/// <summary>
		/// Builds the list of commands that apply to the current diagram selection. A partition
		/// offers switch in or out (tables only), split, filegroup change (tables and schemes) and
		/// staging table (tables only). A boundary offers only drop boundary. Anything else gives
		/// an empty list.
		/// </summary>
		public System.Collections.ArrayList GetCommands()
		{
			TopDbObject topObj = P.boxObjects.SelectedObject;
			
			DiagSelType type = P.Diagrammatizer.SelectedObjectType;
			int selIndex = P.Diagrammatizer.SelectedObjectIndex;
			object selObj = P.Diagrammatizer.SelectedObject;
			
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			
			// True for any table. Tables only appear in the tree when they are partitioned (see
			// DisplayTree).
			bool isPartitionedTable = topObj is DbTable;
			if (type == DiagSelType.Partition)
			{
				if (isPartitionedTable)
				{
					// In this branch the diagram's selected object is expected to be a
					// PartitionInfo, because a table is selected and the selection type is
					// Partition.
					PartitionInfo pInfo = (PartitionInfo) selObj;
					// An empty partition (RowsCount of zero or less) can only receive data, so
					// SWITCH IN is offered. A partition with rows can only be switched out.
					if (pInfo.RowsCount <= 0)
						result.Add(new Command(CommandType.SwitchIn));
					else 
					{
						result.Add(new Command(CommandType.SwitchOff));
					}
				}
				result.Add(new Command(CommandType.SplitRange));
				if (isPartitionedTable || topObj is PartitionScheme)
					result.Add(new Command(CommandType.ChangeFg, true));
				if (isPartitionedTable)
					result.Add(new Command(CommandType.CreateTemplate));
			} else if (type == DiagSelType.Bound)
				result.Add(new Command(CommandType.DropBound));
			
			return result;
		}
		
		/// <summary>
		/// Dispatches a command returned by GetCommands. Commands that take a partition get the
		/// diagram's current selected index. Unknown types do nothing.
		/// </summary>
		public void ExecuteCommand(CommandType type)
		{
			switch (type) {
				case CommandType.ChangeFg:
					ChangeFileGroup();
					break;
				case CommandType.DropBound:
					DropBoundary();
					break;
				case CommandType.SplitRange:
					SplitRange();
					break;
				case CommandType.SwitchOff:
					// The diagram's selected index is passed as the partition ID. The same index
					// is used for switch-in and for the staging table.
					PartitionSwitchOff(P.Diagrammatizer.SelectedObjectIndex);
					break;
				case CommandType.SwitchIn:
					PartitionSwitchIn(P.Diagrammatizer.SelectedObjectIndex);
					break;
				case CommandType.CreateTemplate:
					CreateStagingTable(P.Diagrammatizer.SelectedObjectIndex);
					break;
				default:
					break;
			}
		}

    }
}
