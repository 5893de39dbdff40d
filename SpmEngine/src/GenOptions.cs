/*
 * Holds one shared set of helpers for generating and showing SQL Server values: culture-based date
 * and time formats, a pool of reusable StringBuilders, literal formatting and parsing, and
 * type-specific stepping of values next to partition bounds. The NationalCulture setter fills
 * DateFormat, TimeFormat and DateTimeFormat, which DateToString reads for display text.
 * ValueToString branches on a value's runtime type, ValueWithSign builds comparison text on top of
 * it, and ToHex borrows a pooled builder and returns it in a finally block. DecObject,
 * UpperObject, LowerObject, GetDiff, Scale and IsZero unbox values by SqlDataType or runtime type,
 * so the boxed CLR type must match or a cast fails. IntCollection is a typed list of ints over
 * CollectionBase.
 */
using System;
using System.Globalization;
using System.Data.SqlTypes;
using System.Text;
using System.Collections.Specialized;

namespace SpmEngine
{
	public class GenOptions {
        private GenOptions()
        {
        }
        // информация о культуре
        private CultureInfo  _NationalCulture;
        /// <summary>
        /// The value must not be null, because the setter calls GetFormat on it right away.
        /// </summary>
        public CultureInfo NationalCulture {
            get { return _NationalCulture;}
            set {
                _NationalCulture = value;
                // The three format strings are derived here; for example, en-US gives the short
                // date "M/d/yyyy" and the long time "h:mm:ss tt", joined as "M/d/yyyy h:mm:ss tt".
                DateTimeFormatInfo dtf = (DateTimeFormatInfo)_NationalCulture.GetFormat(typeof(DateTimeFormatInfo));
                DateFormat = dtf.ShortDatePattern;
                TimeFormat = dtf.LongTimePattern;
                DateTimeFormat = DateFormat + " " + TimeFormat;
            }
        }
        //--------------------------
        private const int BUILDER_COUNT = 10;
        /// <summary>
        /// Parallel arrays created on the first GetStringBuilder call; builders_is_busy[i] is true
        /// while slot i is lent out.
        /// </summary>
        private StringBuilder[] builders = null;
        private bool[] builders_is_busy = null;
        /// <summary>
        /// Scans the slots in order and lends the first free one, creating its builder on first
        /// use. At most BUILDER_COUNT builders can be out at once, and the next request throws
        /// OverflowException, so every borrower must call ReleaseStringBuilder, best in a finally
        /// block as ToHex does.
        /// </summary>
        public StringBuilder GetStringBuilder() {
            if (builders == null) {
                builders = new StringBuilder[BUILDER_COUNT];
                builders_is_busy = new bool[BUILDER_COUNT];
            }
            for (int i = 0; i < BUILDER_COUNT; i++) {
                if (!builders_is_busy[i]) {
                    StringBuilder builder = builders[i];
                    if (builder == null) {
                        builder = new StringBuilder();
                        builders[i] = builder;
                    } else {
                        // Setting Length to 0 drops the previous borrower's text but keeps the
                        // buffer for reuse.
                        builder.Length = 0;
                    }
                    builders_is_busy[i] = true;
                    return builder;
                }
            }
            throw new OverflowException("builders");
        }

        /// <summary>
        /// Matches by reference, so a builder that did not come from the pool is ignored. It must
        /// not run before any GetStringBuilder call, because until then builders is null.
        /// </summary>
        public void ReleaseStringBuilder(StringBuilder builder) {
            for (int i = 0; i < BUILDER_COUNT; i++) {
                if (builders[i] == builder) {
                    builders_is_busy[i] = false;
                    return;
                }
            }
        }

        internal string FormatID(string id) {
            // Wraps the identifier as it is, so Orders becomes [Orders].
            return '[' + id + ']';
        }
		/// <summary>
		/// The constructor is private, so every caller shares this one instance, along with its
		/// formats and builder pool.
		/// </summary>
		public static readonly GenOptions Inst = new GenOptions();

		/// <summary>
		/// Gives the bare T-SQL type name without length or precision, as used by the CONVERT text
		/// in ValueToString and by DecObject's error text; any type not listed, such as Text, Image
		/// or Timestamp, throws NotSupportedException that carries the numeric enum value.
		/// </summary>
		public string TypeToString(SqlDataType type) {
			switch(type) {
				case(SqlDataType.BigInt		): return "bigint"; 		// +
				case(SqlDataType.Bit		): return "bit"; 			// +
				case(SqlDataType.DateTime	): return "datetime"; 		// +
				case(SqlDataType.Decimal	): return "decimal"; 		// +
				case(SqlDataType.Float		): return "float"; 			// +
				case(SqlDataType.Int		): return "int"; 			// +
				case(SqlDataType.Money		): return "money"; 			// +
				case(SqlDataType.Numeric	): return "numeric"; 		// +
				case(SqlDataType.Real		): return "real"; 			// +
				case(SqlDataType.SmallDateTime): return "smalldatetime";// +
				case(SqlDataType.SmallInt	): return "smallint"; 		// +
				case(SqlDataType.SmallMoney	): return "smallmoney";		// +
				case(SqlDataType.SqlVariant	): return "sql_variant"; 	// +
				case(SqlDataType.TinyInt	): return "tinyint"; 		// +
				case(SqlDataType.UniqueIdentifier): return "uniqueidentifier";// +

				case(SqlDataType.VarBinary	): return "varbinary"; 		// +
				case(SqlDataType.VarChar	): return "varchar"; 		// +
				// примеч.: IMAGE, TEXT, NTEXT не могут быть ключами в уик. индексах
				case(SqlDataType.Binary	): return "binary";				// +
				case(SqlDataType.Char	): return "char";				// +
				case(SqlDataType.NChar	): return "nchar";				// +
				case(SqlDataType.NVarChar): return "nvarchar";			// +
				// примеч.: нельзя исп-ть timestamp, т.к. он меняется при любом обновлении
				default: throw new NotSupportedException(((int)type).ToString());
			}
		}

		/// <summary>
		/// Выводит значение со знаком. Если isLower = false, то знак ставится слева.
		/// </summary>
		public string ValueWithSign(object value, SqlDataType type, string sign, bool isLower) {
			// Only the two date types are adjusted; all other values keep the sign they came with.
			switch(type) {
				case(SqlDataType.SmallDateTime):
				case(SqlDataType.DateTime): {
						DateTime value2 = (DateTime)value;
						string cmp = null; // новый sign, д.б. противоположного знаку смысла
						// For a lower bound a strict "<" may become "<=", and for an upper bound
						// "<=" may become "<"; cmp stays null for any other sign.
						if (isLower) {
							if (sign == "<") cmp = "<=";
						} else {
							if (sign == "<=") cmp = "<";
						}
						if (cmp != null) {
							// коррекция
							if (type == SqlDataType.DateTime) {
								// Example: a DateTime at 10:00:59.997 with isLower and "<" becomes
								// 10:01:00.000 with "<=".
								if (value2.Second == 59 && value2.Millisecond == 997) { //xx:xx:59.997
									value = value2.AddMilliseconds(3);
									sign = cmp;
								}
							} else {
								// For smalldatetime, any value in the 23:59 minute moves to the
								// next midnight; its seconds are not checked.
								if (value2.Hour == 23 && value2.Minute == 59) { //23:59:xx.xxx
									value = value2.AddMinutes(1);
									sign = cmp;
								}
							}
						}
					}
					break;
			}
			// With isLower the value comes first, as in "100 <"; otherwise the sign leads, as in
			// "< 100".
			if (isLower) {
				return ValueToString(value, type, FormatType.Display) + " " + sign;
			} else {
				return sign + " " + ValueToString(value, type, FormatType.Display);
			}
		}

		public string ValueToString(object value, SqlDataType type) {
			return ValueToString(value, type, FormatType.Script);
		}

		/// <summary>
		/// The checks run in order: null or DBNull, string, byte array, DateTime, Guid, bool, long
		/// for display, and then the general fallback.
		/// </summary>
		public string ValueToString(object value, SqlDataType type, FormatType formatType) {
			if (value == null || value is DBNull) {
				return "NULL";
			}
			if (value is string) {
				string s = (string)value;
				// Display text is cut to 200 characters plus "..." before the quotes are doubled,
				// so the doubled text can be longer.
				if (formatType == FormatType.Display && s.Length > 200) {
					s = s.Substring(0, 200) + "...";
				}
				// Doubling single quotes keeps the literal valid: O'Brien becomes 'O''Brien'.
				s = s.Replace("'", "''");
				switch (type) {
					case SqlDataType.NChar:
					case SqlDataType.NVarChar:
					case SqlDataType.SqlVariant:
						// The Unicode types get the N prefix, for example N'abc'; every other
						// column type gets a plain quoted literal.
						return string.Format("N'{0}'", s);
					default:
						return string.Format("'{0}'", s);
				}
			}
			if (value is byte[]) {
				string s = ToHex(value);
				// A bare hex literal is used for display and for the binary types, while script
				// text for other columns wraps it, as in CONVERT(varchar, 0x4142), and that call
				// throws for types TypeToString does not map.
				if (formatType == FormatType.Display ||
					type == SqlDataType.Binary ||
					type == SqlDataType.VarBinary) {
					return s;
				} else {
					return string.Format("CONVERT({0}, {1})", TypeToString(type), s);
				}
			}
			if (value is DateTime) {
				DateTime d = (DateTime)value;
				return DateToString(d, formatType);
			}
			if (value is SqlGuid || value is Guid) {
				if (formatType == FormatType.Display) {
					// Guids are upper-cased in both formats and quoted only in script text.
					return value.ToString().ToUpper();
				} else {
					return string.Format("'{0}'", value.ToString().ToUpper());
				}
			}
			if (value is bool) {
				// Booleans always become 0 or 1, matching a bit column.
				return ((bool)value == false) ? "0" : "1";
			}
			if (value is long && formatType == FormatType.Display) {
				// Only long values get group separators, using the current culture, so 1234567
				// shows as 1,234,567 under en-US.
				return ((long)value).ToString("N0");
			}
			// All other values, including decimals, use ToString: a script in the invariant culture,
			// so that a decimal point stays a point, and any other format under the current culture.
			return (formatType == FormatType.Script) ? Convert.ToString(value, CultureInfo.InvariantCulture) : value.ToString();
		}

		public string DateToString(DateTime d, FormatType formatType) {
			// A value counts as date-only only at exact midnight; any nonzero time field keeps the
			// time part.
			bool isTime = d.Hour != 0 || d.Minute != 0 || d.Second != 0 || d.Millisecond != 0;
			if (formatType == FormatType.Script) {
				// Script dates use the unseparated yyyyMMdd form, then " HH:mm:ss" when there is a
				// time, then ".fff" only when the milliseconds are nonzero, for example 'yyyyMMdd
				// 14:05:09.120'.
				string s = string.Format("{0}{1}{2}"
					, d.Year.ToString("D4")
					, d.Month.ToString("D2")
					, d.Day.ToString("D2")
					);
				if (isTime) {
					s += string.Format(" {0}:{1}:{2}"
						, d.Hour.ToString("D2")
						, d.Minute.ToString("D2")
						, d.Second.ToString("D2")
						);
					if (d.Millisecond != 0) {
						s += '.' + d.Millisecond.ToString("D3");
					}
				}
				return "'" + s + "'";
			}
			// The display formats come from NationalCulture; until it is set they are null, and
			// DateTime.ToString(null) falls back to the general "G" format.
			if (isTime) {
				return d.ToString(DateTimeFormat);
			}
			return d.ToString(DateFormat);
		}

		/// <summary>
		/// Anything that is not a byte array gives an empty string. Bytes {0x0A, 0xFF} give
		/// "0x0AFF", and an empty array gives just "0x".
		/// </summary>
		private string ToHex(object obj) {
			byte[] arr = obj as byte[];
			if (arr == null) return string.Empty;
			StringBuilder sb = GetStringBuilder();
			try {
				sb.Append("0x");
				for (int i = 0; i < arr.Length; i++) {
					sb.Append(arr[i].ToString("X2"));
				}
				return sb.ToString();
			} finally  {
				// The release runs in finally, so the pooled builder goes back even when
				// formatting throws.
				ReleaseStringBuilder(sb);
			}
		}

		/// <summary>
		/// Reads the text from the right, two hex digits per byte, so an odd-length string takes
		/// its single leading digit as the high byte. Example: "ABC" has length 3, rounded to 4,
		/// giving 2 bytes; "BC" fills index 1 and then "A" fills index 0, so the result is {0x0A,
		/// 0xBC}. The text must carry no "0x" prefix, because byte.Parse with HexNumber rejects it,
		/// and an empty string gives an empty array.
		/// </summary>
		public ByteSaver ParseHex(string text) {
			int length = text.Length;
			if ((length & 0x00000001) != 0) length++;
			length = length >> 1;
			byte[] arr = new byte[length];
			int index = length - 1;
			int pos = text.Length - 2;
			// Letting pos reach -1 is what picks up the lone leading digit of an odd-length
			// string.
			while (pos >= -1 && index >= 0) {
				byte b;
				if (pos < 0) {
					string substr = text.Substring(0, 1);
					b = byte.Parse(substr, NumberStyles.HexNumber);
				} else {
					string substr = text.Substring(pos, 2);
					b = byte.Parse(substr, NumberStyles.HexNumber);
				}
				arr[index] = b;
				pos -= 2;
				index--;
			}
			return new ByteSaver(arr);
		}
        internal object IncObject(object o, SqlDataType type)
        {
            throw new NotImplementedException("IncObject");
        }

            /// <summary>
            /// Изменяет значение самого меньшего возможного значения в сторону уменьшения на шаг
            /// min - step. Если достигнуто минимальное значение, возвращается флаг dataMustBeRemoved.
            /// </summary>
            /// <param name="o">Текущее значение.</param>
            /// <param name="type">Тип столбца.</param>
            /// <param name="dataMustBeRemoved">Д.б. удалены данные.</param>
            /// <returns>Новое значение.</returns>
        internal object LowerObject(object o, SqlDataType type, out bool dataMustBeRemoved)
        {
            // Always returns the minimum of the type and sets the flag only when the value already
            // sits at that minimum; types other than Int, DateTime and BigInt throw.
            if (o is DBNull || o == null)
                throw new NotImplementedException("NULL");

            dataMustBeRemoved = false;
            switch (type) {
                case (SqlDataType.Int):
                    if ((int)o == int.MinValue) {
                        dataMustBeRemoved = true;
                    }
                    return int.MinValue;
                case (SqlDataType.DateTime):
                    if ((DateTime)o == DateTime.MinValue) {
                        dataMustBeRemoved = true;
                    }
                    return DateTime.MinValue;
                case (SqlDataType.BigInt):
                    if ((long) o == long.MinValue) {
                        dataMustBeRemoved = true;
                    }
                    return long.MinValue;
            }
            throw new NotImplementedException("LowerObject");
        }
            /// <summary>
            /// Изменяет значение самого большого возможного значения в сторону увеличения на шаг
            /// max + step. Если достигнуто max значение, возвращается флаг dataMustBeRemoved.
            /// </summary>
            /// <param name="o">Текущее значение.</param>
            /// <param name="column">Столбец.</param>
            /// <param name="dataMustBeRemoved">Д.б. удалены данные.</param>
            /// <returns>Новое значение.</returns>
        internal object UpperObject(object o, DbColumn column, out bool dataMustBeRemoved)
        {
            if (o is DBNull || o == null)
                throw new NotImplementedException("NULL");

            dataMustBeRemoved = false;
            // Returns the type's maximum as the new bound. For Int, SmallInt and TinyInt already
            // at the maximum it returns maximum minus one and sets the flag; for the date types
            // the flag is set at or beyond the range constant.
            switch (column.SqlType) {
                case (SqlDataType.Int):
                    // очень осторожно, так как для разделения требуется max + step
                    if ((int)o == int.MaxValue) {
                        dataMustBeRemoved = true;
                        return int.MaxValue - 1;
                    }
                    return int.MaxValue;
                case (SqlDataType.DateTime):
                    if ((DateTime)o >= MAX_DATETIME) {
                        dataMustBeRemoved = true;
                    }
                    return MAX_DATETIME;
                case (SqlDataType.SmallInt):
                    if ((short)o == short.MaxValue) {
                        dataMustBeRemoved = true;
                        // short.MaxValue - 1 is computed as int, so this branch returns a boxed
                        // int, while the branch below returns a boxed short; the TinyInt branch
                        // does the same with int and byte.
                        return short.MaxValue - 1;
                    }
                    return short.MaxValue;
                case (SqlDataType.TinyInt):
                    if ((byte)o == byte.MaxValue) {
                        dataMustBeRemoved = true;
                        return byte.MaxValue - 1;
                    }
                    return byte.MaxValue;
                case (SqlDataType.SmallDateTime):
                    if ((DateTime)o >= MAX_SMALLDATETIME) {
                        dataMustBeRemoved = true;
                    }
                    return MAX_SMALLDATETIME;
                case (SqlDataType.BigInt):
                    if ((long)o == long.MaxValue) {
                        dataMustBeRemoved = true;
                    }
                    return long.MaxValue;
            }
            throw new NotImplementedException("UpperObject");
        }
            /// <summary>
            /// Значение достигнет точки разделения, если из него вычесть событие.
            /// Единственной проблемой является то, что нужно учитывать min
            /// значение, к-е м.б. достигнуто.
            /// </summary>
            /// <param name="o">Левая граница</param>
            /// <param name="column">Столбец.</param>
            /// <param name="dataMustBeRemoved">Д.б. удалены данные.</param>
            /// <returns>Точка разделения.</returns>
        public object DecObject(object o, DbColumn column, out bool dataMustBeRemoved)
        {
            // Returns the value one step below: 1 for the integer types, 10^-Scale for decimal and
            // numeric, 0.0001 for the money types, 3 ms for datetime and one minute for
            // smalldatetime. At the type's minimum it returns the value unchanged and sets the
            // flag.
            if (o is DBNull || o == null)
                throw new NotImplementedException("NULL");
            SqlDataType type = column.SqlType;

            dataMustBeRemoved = false;
            switch (type) {
                case (SqlDataType.Int):
                    int oi = (int)o;
                    if (oi == int.MinValue) {
                                dataMustBeRemoved = true;
                        return oi;
                    }
                    return oi - 1;
                case (SqlDataType.SmallInt):
                    short os = (short)o;
                    if (os == short.MinValue) {
                                dataMustBeRemoved = true;
                        return os;
                    }
                    // As in UpperObject, os - 1 and ob - 1 below are int arithmetic, so these
                    // branches return a boxed int.
                    return os - 1;
                case (SqlDataType.TinyInt):
                    byte ob = (byte)o;
                    if (ob == 0) {
                                dataMustBeRemoved = true;
                        return ob;
                    }
                    return ob - 1;
                case (SqlDataType.Decimal):
                case (SqlDataType.Numeric):
                    // должно быть меньше столбикового, но столько же разрядов
                    decimal od = (decimal)o;
                    if (od == decimal.MinValue) {
                                dataMustBeRemoved = true;
                        return od;
                    }
                    // The step is 10 to the power -Scale: with Scale 2, dif is 1/10/10 = 0.01 and
                    // 5.25 becomes 5.24, while Scale 0 keeps a step of 1.
                    decimal dif = new decimal(1);
					for (int i = 0; i < column.Scale; i++) {
						dif = dif / (new decimal(10));
					}
                    return od - dif;
                case (SqlDataType.Money):
                case (SqlDataType.SmallMoney):
                    // The money types keep four decimal places, so the step subtracted here is
                    // 0.0001. This branch has no underflow check.
                    return (decimal)o - new decimal(1, 0, 0, false, 4);
                case (SqlDataType.BigInt):
                    // должно быть меньше столбикового, но столько же разрядов
                    long ol = (long)o;
                    if (ol == long.MinValue) {
                                dataMustBeRemoved = true;
                        return ol;
                    }
                    return ol - 1;
                case (SqlDataType.DateTime):
                    DateTime od2 = (DateTime)o;
                    // A step of 3 ms matches datetime's smallest tick. A result at or below
                    // MIN_DATETIME is clamped to it and flagged, so a value exactly 3 ms above the
                    // minimum is flagged too.
                    od2 = od2.AddMilliseconds(-3);
                    if (od2 <= MIN_DATETIME) {
                        dataMustBeRemoved = true;
                        return MIN_DATETIME;
                    }
                    return od2;
                case (SqlDataType.SmallDateTime):
                    DateTime od3 = (DateTime)o;
                    // только секунды
                    int msec = od3.Second * 1000 + od3.Millisecond;
                    od3 = new System.DateTime(od3.Year, od3.Month, od3.Day, od3.Hour, od3.Minute,0);
                    if (msec >= 29999) {
                        od3 = od3.AddMinutes(1);
                    }
                    od3 = od3.AddMinutes(-1);
                    if (od3 <= MIN_SMALLDATETIME) {
                        dataMustBeRemoved = true;
                        return MIN_SMALLDATETIME;
                    }
                    return od3;

                default:
                            // For types TypeToString does not map, its NotSupportedException comes
                            // out here in place of this one.
                            string str = "DecObject: " + TypeToString(type);
                            throw new NotImplementedException(str);
            }
        }

            /// <summary>
            /// Проверка, возможно ли инкрементировать/декрементировать объект этого типа.
            /// </summary>
            /// <param name="parameter">Параметр.</param>
            /// <returns>Результат проверки.</returns>
        public bool CanIncDec(DbColumn parameter)
        {
            // Lists exactly the ten types that DecObject handles, so a true result means DecObject
            // will not throw for the type.
            switch (parameter.SqlType) {
                case (SqlDataType.Int):
                case (SqlDataType.Money):
                case (SqlDataType.SmallInt):
                case (SqlDataType.TinyInt):
                case (SqlDataType.SmallMoney):
                case (SqlDataType.DateTime):
                case (SqlDataType.SmallDateTime):
                case (SqlDataType.Decimal):
                case (SqlDataType.Numeric):
                case (SqlDataType.BigInt):
                    return true;
            }
            return false;
        }

        /// <summary>
        /// These bounds of the SQL Server datetime and smalldatetime ranges are whole days at
        /// midnight; DecObject clamps to the minimums and UpperObject to the maximums.
        /// </summary>
        private readonly DateTime MIN_DATETIME = new DateTime(1753, 1, 1);
        private readonly DateTime MIN_SMALLDATETIME = new DateTime(1900, 1, 1);
        private readonly DateTime MAX_DATETIME = new DateTime(9999, 12, 31);
        private readonly DateTime MAX_SMALLDATETIME = new DateTime(2079, 06, 06);
        /// <summary>
        /// Filled only by the NationalCulture setter and null until then.
        /// </summary>
        public string DateTimeFormat;
        public string TimeFormat, DateFormat;

        public bool IsSupportedType(SqlDataType type)
        {
            // Only Unknown is rejected; every other enum value passes, even ones TypeToString
            // cannot map.
            switch (type) {
                case (SqlDataType.Unknown):
                    return false;
                default:
                    return true;
            }
        }
            
            /// <summary>
            ///  Возвращает объект db.Schema.Name из String.
            ///  Разделители - '.'
            /// </summary>
            /// <param name="fullname">Полное имя объекта (включая Schema).</param>
            /// <returns>Объект ObjKey.</returns>
            internal ObjKey ParseName(string fullname)
            {
                // Splits on dots outside brackets and keeps the last two parts, so "db.dbo.Orders"
                // gives schema dbo and name Orders. For "[my.schema].[t]" the dot inside the
                // brackets is skipped by jumping to the closing bracket, giving schema my.schema
                // and name t.
                if (fullname == null) return new ObjKey(string.Empty, string.Empty);
                string schema;
                string name;
                StringCollection l = new StringCollection();
                int pos, prev_pos;
                fullname = fullname.Trim();
                pos = 0;
                prev_pos = 0;
                // The loop also ends when pos passes the end, so a trailing dot adds no empty
                // part: "dbo." gives the name dbo and an empty schema.
                while (pos < fullname.Length && pos >= 0) {
                    if (fullname[pos] == '[') {
                        // найти ']'
                        pos = fullname.IndexOf(']', pos);
                        // An unmatched '[' stops parsing, and text from it onward is dropped;
                        // "[abc" alone leaves the list empty, so both parts are empty.
                        if (pos < 0) {
                            break;
                        }
                    }
                    pos = fullname.IndexOf('.', pos);
                    if (pos >= 0) {
                        l.Add(fullname.Substring(prev_pos, pos - prev_pos));
                        pos++;
                        prev_pos = pos;
                        continue;
                    } else {
                        l.Add(fullname.Substring(prev_pos));
                        break;
                    }
                }
                // One part means an empty schema, and with three or more parts the leading ones,
                // such as a database name, are dropped.
                switch (l.Count) {
                    case (0):
                        schema = string.Empty;
                        name = string.Empty;
                        break;
                    case (1):
                        schema = string.Empty;
                        name = l[0];
                        break;
                    default:
                        schema = l[l.Count - 2];
                        name = l[l.Count - 1];
                        break;
                }
                // Only one outer pair of brackets is stripped from each part.
                if (schema.StartsWith("[") && schema.EndsWith("]")) {
                    schema = schema.Substring(1, schema.Length - 2);
                }
                if (name.StartsWith("[") && name.EndsWith("]")) {
                    name = name.Substring(1, name.Length - 2);
                }
                return new ObjKey(schema, name);
            }

        internal bool RecommendToAlign(SqlDataType type) {
            // True only for the integer types and bit; the decimal and floating types, and all
            // other types, give false.
            switch(type) {
				case(SqlDataType.TinyInt		): 
				case(SqlDataType.BigInt		):
				case(SqlDataType.SmallInt		):
				case(SqlDataType.Int			):
				case(SqlDataType.Bit			): return true;
				
				case (SqlDataType.Numeric):
				case (SqlDataType.Decimal):
				case (SqlDataType.Money):
				case (SqlDataType.SmallMoney):
				case (SqlDataType.Real):
				case (SqlDataType.Float): return false;
				default: return false;
			}
        }

		/// <summary>
		/// Returns last minus first in a type-specific boxed form: long, double milliseconds for
		/// dates, decimal, int (tinyint and smallint are promoted), float or double. For example,
		/// Int values 10 and 25 give 15. Each of these result types is one that Scale and IsZero
		/// accept.
		/// </summary>
		public object GetDiff(object first, object last, SqlDataType type) {
			try {
				switch(type) {
					case(SqlDataType.BigInt		): return (long)last - (long)first;
					case(SqlDataType.SmallDateTime):
					// Subtracting two DateTimes gives a TimeSpan, and its TotalMilliseconds is a
					// double.
					case(SqlDataType.DateTime		): return ((DateTime)last - (DateTime)first).TotalMilliseconds;
					case(SqlDataType.Decimal		):
					case(SqlDataType.Numeric		):
					case(SqlDataType.SmallMoney		):
					case(SqlDataType.Money 			): return ((decimal)last - (decimal)first);
					case(SqlDataType.Int			): return (int)last - (int)first;
					case(SqlDataType.TinyInt		): return (byte)last - (byte)first;
					case(SqlDataType.SmallInt		): return (short)last - (short)first;
					case(SqlDataType.Real			):
					case(SqlDataType.Float): {
						// Real and Float choose by the runtime type of last; any other runtime
						// type falls through to the NotImplementedException below.
						if (last is Single) {
							return (float)last - (float)first;
						} else if (last is double) {
							return (double)last - (double)first;
						}
					}
					throw new NotImplementedException(last.GetType().ToString());
					default: throw new NotSupportedException(((int)type).ToString());
				}
			} catch (InvalidCastException e) {
				// A boxed value of the wrong CLR type is rethrown with the numeric enum value as
				// the message and the original as the inner exception.
				throw new InvalidCastException(((int)type).ToString(), e);
			}
		}

		/// <summary>
		/// Computes x * part / total in total's runtime type and truncates to int, multiplying
		/// before dividing. For example, x = 100, part = 25L and total = 200L give 2500 / 200 = 12.
		/// part must have the same runtime type as total, and IsZero can check total before
		/// dividing.
		/// </summary>
		public int Scale(int x, object part, object total) {
			try {
				if (total is long) return (int)((long)x * ((long)part) / ((long)total));
				if (total is int) return (int)((long)x * ((int)part) / ((int)total));
				if (total is short) return x * (short)part / (short)total;
				if (total is byte) return x * (byte)part / (byte)total;
				if (total is decimal) return (int)((decimal)x * (decimal)part / (decimal)total);
				if (total is Single) return (int)(x * (Single)part / (Single)total);
				if (total is Double) return (int)(x * (Double)part / (Double)total);
                throw new NotImplementedException(total.GetType().ToString());
			} catch (InvalidCastException e) {
                // The new message carries both values and their runtime types, with the cast
                // failure as the inner exception.
                throw new InvalidCastException(
                    string.Format("total=({0}, {1}), part=({2}, {3})",
                    total, total.GetType(), part, part.GetType())
                    , e);
			}
		}

		/// <summary>
		/// Recognises the same seven numeric types as Scale and throws for any other type.
		/// </summary>
		public bool IsZero(object obj) {
			if (obj is long) return (long)obj == 0;
			if (obj is int) return (int)obj == 0;
			if (obj is short) return (short)obj == 0;
			if (obj is byte) return (byte)obj == 0;
			if (obj is decimal) return (decimal)obj == 0;
			if (obj is Single) return (Single)obj == 0;
			if (obj is double) return (double)obj == 0;
			throw new NotImplementedException(obj.GetType().ToString());
		}
	}
    /// <summary>
    /// A typed wrapper that stores boxed ints in CollectionBase's list.
    /// </summary>
    public class IntCollection : System.Collections.CollectionBase
    {
		public int this[int index] {
			get { return (int)List[index]; }
			set { List[index] = value; }
		}

        #region Methods

		public int Add(int value)
        {
            // Invokes the OnInsert, OnInsertComplete and OnValidate methods.
            return List.Add(value);
        }

        public int IndexOf(int value)
        {
            // Boxed ints compare by value, so this finds an equal int, or returns -1 when there is
            // none.
            return List.IndexOf(value);
        }

        public void Insert(int index, int value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// CollectionBase throws ArgumentException when the value is not in the list.
        /// </summary>
        public void Remove(int value)
        {
            // Invokes the OnRemove, OnRemoveComplete methods.
            List.Remove(value);
        }

        #endregion

    }
}
