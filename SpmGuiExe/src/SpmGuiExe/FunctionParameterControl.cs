/*
 * Lets the user pick a SQL data type for a function parameter and edit its length, precision,
 * scale and collation, showing only the fields that fit the chosen type. Three short arrays run
 * parallel to dataTypes and the combo items, so each type keeps its own edited values when the
 * user switches away and back. Choosing a type copies that type's stored values into the text
 * boxes, and the text boxes write edits back into the same slot. Initialize(db) fills the
 * collation list, and GetParameter builds a DbColumn from the current slot.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe
{
	internal class FunctionParameterControl : System.Windows.Forms.UserControl
	{
		#region GUI
		private System.Windows.Forms.ComboBox comboTypes;
		private System.Windows.Forms.Label labelDataTypes;
		internal System.Windows.Forms.ComboBox comboCollations;
		private System.Windows.Forms.Label labelCollation;
		private System.Windows.Forms.Label labelLength;
		private System.Windows.Forms.TextBox textLength;
		private System.Windows.Forms.TextBox textPrec;
		private System.Windows.Forms.Label labelPrec;
		private System.Windows.Forms.TextBox textScale;
		private System.Windows.Forms.Label labelScale;
		private System.ComponentModel.Container components = null;
		#endregion

		#region data
		/// <summary>
		/// The order here fixes the combo item order, so index i in the combo, dataTypes and the
		/// three value arrays always names the same type.
		/// </summary>
		private SqlDataType[] dataTypes;
		private short[]   aLengths;
		private short[] aScales;
		private short[] aPrecisions;
		#endregion
		/// <summary>
		/// GetParameter reads this field rather than comboCollations.Visible, since the WinForms
		/// Visible getter also reports false while a parent is hidden.
		/// </summary>
		bool _CollationVisible = false;

		/// <summary>
		/// Raised only after a valid selection has loaded its values into the text boxes.
		/// </summary>
		public event EventHandler TypeChanged;

		public FunctionParameterControl()
		{
			InitializeComponent();

			// Must run before LinkHandlers and the selection below, so the arrays exist when the
			// first SelectedIndexChanged fires.
			LoadDataTypes();

			// The Length box is limited by the SmallInt figure because lengths are stored as
			// short, and the other two boxes by TinyInt because they are read as byte.
			textLength.MaxLength  = (InputProcessing.GetMaxLength(SqlDataType.SmallInt));
			textScale.MaxLength = (InputProcessing.GetMaxLength(SqlDataType.TinyInt));
			textPrec.MaxLength = (InputProcessing.GetMaxLength(SqlDataType.TinyInt));

			LinkHandlers();
			// Handlers are already linked, so this selection runs comboTypes_SelectedIndexChanged
			// and fills the boxes with DateTime's values of 0.
			comboTypes.SelectedIndex = comboTypes.FindString( GenOptions.Inst.TypeToString( SqlDataType.DateTime ) );
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboTypes = new System.Windows.Forms.ComboBox();
			this.labelDataTypes = new System.Windows.Forms.Label();
			this.comboCollations = new System.Windows.Forms.ComboBox();
			this.labelCollation = new System.Windows.Forms.Label();
			this.labelLength = new System.Windows.Forms.Label();
			this.textLength = new System.Windows.Forms.TextBox();
			this.textPrec = new System.Windows.Forms.TextBox();
			this.labelPrec = new System.Windows.Forms.Label();
			this.textScale = new System.Windows.Forms.TextBox();
			this.labelScale = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// comboTypes
			// 
			this.comboTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboTypes.Location = new System.Drawing.Point(80, 0);
			this.comboTypes.Name = "comboTypes";
			this.comboTypes.Size = new System.Drawing.Size(165, 21);
			this.comboTypes.TabIndex = 1;
			// 
			// labelDataTypes
			// 
			this.labelDataTypes.AutoSize = true;
			this.labelDataTypes.Location = new System.Drawing.Point(15, 4);
			this.labelDataTypes.Name = "labelDataTypes";
			this.labelDataTypes.Size = new System.Drawing.Size(59, 13);
			this.labelDataTypes.TabIndex = 0;
			this.labelDataTypes.Text = "&Data type:";
			// 
			// comboCollations
			// 
			this.comboCollations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCollations.DropDownWidth = 220;
			this.comboCollations.Location = new System.Drawing.Point(80, 55);
			this.comboCollations.Name = "comboCollations";
			this.comboCollations.Size = new System.Drawing.Size(165, 21);
			this.comboCollations.TabIndex = 5;
			// 
			// labelCollation
			// 
			this.labelCollation.AutoSize = true;
			this.labelCollation.Location = new System.Drawing.Point(22, 59);
			this.labelCollation.Name = "labelCollation";
			this.labelCollation.Size = new System.Drawing.Size(52, 13);
			this.labelCollation.TabIndex = 4;
			this.labelCollation.Text = "&Collation:";
			// 
			// labelLength
			// 
			this.labelLength.AutoSize = true;
			this.labelLength.Location = new System.Drawing.Point(30, 33);
			this.labelLength.Name = "labelLength";
			this.labelLength.Size = new System.Drawing.Size(44, 13);
			this.labelLength.TabIndex = 2;
			this.labelLength.Text = "&Length:";
			// 
			// textLength
			// 
			this.textLength.Location = new System.Drawing.Point(80, 30);
			this.textLength.Name = "textLength";
			this.textLength.Size = new System.Drawing.Size(55, 21);
			this.textLength.TabIndex = 3;
			// 
			// textPrec
			// 
			this.textPrec.Location = new System.Drawing.Point(80, 30);
			this.textPrec.Name = "textPrec";
			this.textPrec.Size = new System.Drawing.Size(55, 21);
			this.textPrec.TabIndex = 3;
			// 
			// labelPrec
			// 
			this.labelPrec.AutoSize = true;
			this.labelPrec.Location = new System.Drawing.Point(21, 33);
			this.labelPrec.Name = "labelPrec";
			this.labelPrec.Size = new System.Drawing.Size(53, 13);
			this.labelPrec.TabIndex = 2;
			this.labelPrec.Text = "&Precision:";
			// 
			// textScale
			// 
			this.textScale.Location = new System.Drawing.Point(80, 55);
			this.textScale.Name = "textScale";
			this.textScale.Size = new System.Drawing.Size(55, 21);
			this.textScale.TabIndex = 5;
			// 
			// labelScale
			// 
			this.labelScale.AutoSize = true;
			this.labelScale.Location = new System.Drawing.Point(38, 59);
			this.labelScale.Name = "labelScale";
			this.labelScale.Size = new System.Drawing.Size(36, 13);
			this.labelScale.TabIndex = 4;
			this.labelScale.Text = "&Scale:";
			// 
			// FunctionParameterControl
			// 
			this.Controls.Add(this.comboTypes);
			this.Controls.Add(this.labelDataTypes);
			this.Controls.Add(this.textScale);
			this.Controls.Add(this.textLength);
			this.Controls.Add(this.comboCollations);
			this.Controls.Add(this.textPrec);
			this.Controls.Add(this.labelPrec);
			this.Controls.Add(this.labelScale);
			this.Controls.Add(this.labelLength);
			this.Controls.Add(this.labelCollation);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.Name = "FunctionParameterControl";
			this.Size = new System.Drawing.Size(255, 85);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void LinkHandlers()
		{
			textLength.KeyPress += new KeyPressEventHandler(text_KeyPress);
			textPrec.KeyPress += new KeyPressEventHandler(text_KeyPress);
			textScale.KeyPress += new KeyPressEventHandler(text_KeyPress);

			textLength.TextChanged += new EventHandler(text_TextChanged);
			textScale.TextChanged += new EventHandler(text_TextChanged);
			textPrec.TextChanged += new EventHandler(text_TextChanged);

			comboTypes.SelectedIndexChanged += new EventHandler(comboTypes_SelectedIndexChanged);
		}

		public void Initialize(Database db)
		{
			// Clearing first lets the method be called again for another database without
			// duplicating entries.
			comboCollations.Items.Clear();

			foreach (string c in db.Collations)
			{
				comboCollations.Items.Add(c);
			}

			if (db.DefaultCollation != null)
			{
				comboCollations.Text = db.DefaultCollation;
			}
		}

		private void LoadDataTypes()
		{
			this.dataTypes =	new SqlDataType[]	{
													SqlDataType.BigInt,
													SqlDataType.Binary,
													SqlDataType.Bit,
													SqlDataType.Char,
													SqlDataType.DateTime,
													SqlDataType.Decimal,
													SqlDataType.Float,
													SqlDataType.Int,
													SqlDataType.Money,
													SqlDataType.NChar,
													SqlDataType.Numeric,
													SqlDataType.NVarChar,
													SqlDataType.Real,
													SqlDataType.SmallDateTime,
													SqlDataType.SmallInt,
													SqlDataType.SmallMoney,
													SqlDataType.TinyInt,
													SqlDataType.UniqueIdentifier,
													SqlDataType.VarBinary,
													SqlDataType.VarChar
													};

			int count = this.dataTypes.Length;
			this.aLengths = new short[count];
			this.aPrecisions = new short[count];
			this.aScales = new short[count];

			for(int i = 0; i < this.dataTypes.Length; ++i)
			{
				SqlDataType t = this.dataTypes[i];
				
				this.aLengths[i] = GetDefaultLength(t);
				this.aPrecisions[i] = GetDefaultPrecision(t);
				// Every scale starts at 0, while precision starts at 18 only for Numeric and
				// Decimal.
				this.aScales[i] = 0;

				this.comboTypes.Items.Add( GenOptions.Inst.TypeToString( t ) );
             }
		}

		#region Visible properties
		bool LenVisible
		{
			get { return textLength.Visible; }
			set
			{
				textLength.Visible = value;
				labelLength.Visible = value;
			}
		}

		bool PrecScaleVisible
		{
			get { return textPrec.Visible; }
			set
			{
				textPrec.Visible = value;
				labelPrec.Visible = value;

				textScale.Visible = value;
				labelScale.Visible = value;
			}
		}

		bool CollationVisible
		{
			get { return _CollationVisible; }
			set
			{
				_CollationVisible = value;	
				comboCollations.Visible = value;
				labelCollation.Visible = value;
			}
		}

		#endregion

		#region Event handlers
		private void comboTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Runs before the range check, so an empty selection still hides or shows fields based
			// on SelectedDataType being Unknown.
			ShowHideControls();

			int index = comboTypes.SelectedIndex;

			// Assigning the three Text values below fires text_TextChanged, which writes the same
			// numbers back into this slot.
			if( index < 0 || index >= dataTypes.Length ) return;

			textLength.Text = aLengths[index ].ToString();
			textPrec.Text = aPrecisions[index].ToString();
			textScale.Text = aScales[index].ToString();

			if( TypeChanged != null )
			{
				TypeChanged( this, new EventArgs() );
			}
		}

		/// <summary>
		/// textPrec shares textLength's position, and textScale shares comboCollations', so each
		/// branch makes at most one control of each pair visible.
		/// </summary>
		private void ShowHideControls()
		{
			if( SelectedDataType == SqlDataType.VarBinary ||
				SelectedDataType == SqlDataType.Binary  )
			{
				LenVisible = true;
				PrecScaleVisible = false;
				CollationVisible = false;
			}
			else if	( SelectedDataType == SqlDataType.Char ||
				SelectedDataType == SqlDataType.NChar ||
				SelectedDataType == SqlDataType.VarChar ||
				SelectedDataType == SqlDataType.NVarChar )
			{
				LenVisible = true;
				PrecScaleVisible = false;
				CollationVisible = true;
			}
			else if( SelectedDataType == SqlDataType.Numeric ||
				SelectedDataType == SqlDataType.Decimal )
			{
				LenVisible = false;
				PrecScaleVisible = true;
				CollationVisible = false;
			}
			else
			{
				LenVisible = false;
				PrecScaleVisible = false;
				CollationVisible = false;
			}
		}
		#endregion

		/// <summary>
		/// False for Unknown, UniqueIdentifier, SqlVariant, Bit and the binary and character types;
		/// true for every other type.
		/// </summary>
		public bool CanSetRange
		{
			get
			{
				switch( this.SelectedDataType )
				{
					case SqlDataType.Unknown:
					case SqlDataType.UniqueIdentifier:
					case SqlDataType.SqlVariant:
					case SqlDataType.Bit:
					case SqlDataType.VarBinary:
					case SqlDataType.VarChar:
					case SqlDataType.Binary:
					case SqlDataType.Char:
					case SqlDataType.NVarChar:
					case SqlDataType.NChar:
						return false;
					default:
						return true;
				}
			}
		}

		SqlDataType SelectedDataType
		{
			get
			{
				int index = comboTypes.SelectedIndex;
				
				if( index < 0 || index >= dataTypes.Length ) return SqlDataType.Unknown;

				return dataTypes[index];
			}
		}


		short SelectedLength
		{
			get
			{
				SqlDataType type = SelectedDataType;

				// Unknown means no valid selection, so the array is not indexed.
				if( type == SqlDataType.Unknown ) return 0;

				return aLengths[comboTypes.SelectedIndex ];
			}
		}

		/// <summary>
		/// Only Numeric and Decimal get a default precision, here 18; every other type gets 0.
		/// </summary>
		private short GetDefaultPrecision(SqlDataType type)
		{
			switch(type)
			{
				case SqlDataType.Numeric:
				case SqlDataType.Decimal:
					return 18;
			}

			return 0;
		}

		/// <summary>
		/// For example, VarChar starts at 32 and VarBinary at 16; types without a length get 0,
		/// which is also the fallback for an empty or zero length box.
		/// </summary>
		private short GetDefaultLength(SqlDataType type)
		{
			switch(type)
			{
				case SqlDataType.Char:
				case SqlDataType.NChar:
				case SqlDataType.VarChar:
				case SqlDataType.NVarChar:
					return 32;

				case SqlDataType.Binary:
				case SqlDataType.VarBinary:
					return 16;

				default:
					return 0;
			}
		}

		private void text_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Setting Handled to true drops the keystroke, so only characters InputProcessing
			// accepts for an unsigned integer reach the boxes.
			e.Handled = !InputProcessing.CanPass( e.KeyChar, InputFormat.UnsignedIntNumber ) ;
		}

		private void text_TextChanged(object sender, EventArgs e)
		{
			int index = comboTypes.SelectedIndex;

			// Skips writes while nothing is selected, because the index would be outside the
			// arrays.
			if( index < 0 || index >= dataTypes.Length ) return;

			TextBox txb = sender as TextBox;

			if( txb == null ) return;

			if( txb == this.textLength )
			{
				short l = InputProcessing.GetShort(txb);
				// A value of 0 or less falls back to the type's default, so clearing the box on
				// NChar stores 32 rather than 0.
				if( l <= 0 ) l = GetDefaultLength(this.dataTypes[index]);
				this.aLengths[index] = l;
			}
			else
			{
				// Precision and scale come back as a byte and are widened into the short arrays;
				// any box other than textLength and textPrec is taken as textScale.
				byte val = InputProcessing.GetByte(txb);
				if( sender == this.textPrec ) this.aPrecisions[index] = val;
				else this.aScales[index] = val;
			}
		}

		public DbColumn GetParameter()
		{
			DbColumn res;
			int index = comboTypes.SelectedIndex;

			// With no selection the result has type Unknown and length 0.
			if( index < 0 || index >= dataTypes.Length ) return new DbColumn( String.Empty, SqlDataType.Unknown, 0 );

			res = new DbColumn( String.Empty, dataTypes[index], aLengths[index] );
			// Precision and scale are copied for every type, so an Int parameter carries 0 and 0.
			res.Precision	= aPrecisions[index];
			res.Scale		= aScales[index];

			// Collation is set only when a character type made the collation combo visible.
			if( _CollationVisible ) res.Collation = comboCollations.Text;

			return res;
		}
	}
}
