/*
 * Describes one package relationship by id, type, target and target mode. Only the id can change
 * after construction. Equality and hashing use type, target and target mode but ignore the id,
 * which lets XLSXRelations find an already registered relation by value before assigning a new id.
 */
using System;
using System.Collections;

namespace NativeExcel.Core
{
	public class XLSXRelation : Hashtable
	{
		#region Properties
		private string _id;
		private string _type;
		private string _target;
		private string _targetmode;

		internal string Id {
			get { return _id; }
			set { _id = value; }
		}

		internal string Target {
			get { return _target; }
		}

		internal string RType {
			get { return _type; }
		}

		internal string TargetMode {
			get { return _targetmode; }
		}
		#endregion
		#region Constructor
		public XLSXRelation(string AId, string AType, string ATarget, string ATargetMode){
			_id = AId;
			_type = AType;
			_target = ATarget;
			_targetmode = ATargetMode;
		}
		#endregion
		#region Public Methods
		#region Clone
		/// <summary>
		/// A copy keeps the same id and three value fields.
		/// </summary>
		public override object Clone() {
			return new XLSXRelation(_id, _type, _target, _targetmode);
		}
		#endregion

		#region GetHashCode
		/// <summary>
		/// Combines the hash codes of the three value fields, leaving out _id so it stays
		/// consistent with Equals; all three must be non-null.
		/// </summary>
		public override int GetHashCode(){
            int hash = 1;
			hash = (33 * hash) + _type.GetHashCode();
			hash = (hash + hash) >> 5;
			hash = (33 * hash) + _target.GetHashCode();
			hash = (hash + hash) >> 5;
			hash = (33 * hash) + _targetmode.GetHashCode();
			hash = (hash + hash) >> 5;
			return hash;
		}
		#endregion

		#region Equals
		public override bool Equals(object obj) {
            // If parameter is null return false.
            if (obj == null) 
			{
                return false;
            }

			// The same instance is equal to itself without any field comparison.
			if (this == obj) return true; 
			
            // Throws InvalidCastException when given an object that is not an XLSXRelation.
            XLSXRelation p = (XLSXRelation)obj;
            if (_type != p._type) return false;
            if (_target != p._target) return false;
			if (_targetmode != p._targetmode) return false;
            return true;
        }
		#endregion
		#endregion
	}
}
