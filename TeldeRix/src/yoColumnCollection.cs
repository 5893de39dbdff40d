/*
 * Holds an ordered list of yoColumn objects and positions them side by side through their Left
 * values. Add places each new column at the previous column's Right, while ArrangeColumns
 * recomputes every Left from zero using the widths.
 */
using System;
using System.Collections;

namespace TeldeRix
{
	//////////////////////////////////////////////////////////////////////////////////////////////////
	//////////////////////////////////////// yoColumnCollection ////////////////////////////////
	//////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 콜럼 컬랙션
	/// </summary>
    public class yoColumnCollection : CollectionBase
    {
        public yoColumn this[int index] {
            get {return (yoColumn)List[index];}
            set {List[index] = value;}
        }
        /// <summary>
        /// Sets Left before appending: 0 for the first column, otherwise the last column's Right;
        /// returns the new index.
        /// </summary>
        public int Add( yoColumn value ) {
			if (List.Count == 0) {
				value.Left = 0;
			} else {
				value.Left = this[List.Count - 1].Right;
			}
			return(List.Add( value ));
		}
        public int IndexOf( yoColumn value ) {return(List.IndexOf( value ));}
        public void Insert( int index, yoColumn value ) {List.Insert( index, value );}
        public void Remove( yoColumn value )            {List.Remove( value );}
        public bool Contains( yoColumn value )          {return(List.Contains( value ));}

		/// <summary>
		/// Example: widths 30, 50, 20 give Left values 0, 30, 80.
		/// </summary>
		internal void ArrangeColumns() {
			int pos = 0;
			foreach(yoColumn col in List) {
				col.Left = pos;
				pos += col.Width;
			}
		}
    }
}
