/*
 * Holds the relationships of one package part. Add registers a relation under an id the caller
 * chooses. AddItem reuses the id of an equal relation or issues the next "rId" number from FCurId.
 * Store writes every relation, in insertion order, as a complete Relationships XML document.
 */
using System;
using System.Xml;
using System.Collections;

namespace NativeExcel.Core
{
	/// <summary>
	/// _arr keeps insertion order for Store. _relationsById maps id to relation, and
	/// _idsByRelation maps relation to id.
	/// </summary>
	public class XLSXRelations
	{
	/// <summary>
	/// Written as the default namespace of the Relationships element.
	/// </summary>
	private const string XMLNS_PRS = "http://schemas.openxmlformats.org/package/2006/relationships";

		#region Properties
		private ArrayList _arr;
		private Hashtable _relationsById;
		private Hashtable _idsByRelation;
		private int FCurId;
		#endregion

		#region Accessors
		internal int Count {get{return GetCount();}}
		/// <summary>
		/// The setter replaces only the list slot; neither lookup table changes.
		/// </summary>
		internal XLSXRelation this[int index] {get{return GetItem(index);} set{_arr[index] = value;}}
		internal XLSXRelation ById(string rid) {return GetItemById(rid);}
		#endregion

		#region Constructor
		public XLSXRelations()
		{
			FCurId = 0;
			_arr = new ArrayList();
			_relationsById = new Hashtable();
			_idsByRelation = new Hashtable(); 
		}
		#endregion

		#region Private Methods

		#region GetItem
		private XLSXRelation GetItem(int index) {
			return (XLSXRelation)_arr[index];
		}
		#endregion

		#region GetItemById
		private XLSXRelation GetItemById(string rid) {
			return (XLSXRelation)_relationsById[rid];
		}
		#endregion

		#region GetCount
		private int GetCount() {
			return _arr.Count;
		}
		#endregion
		#endregion

		#region Public Methods
		#region Clear
		/// <summary>
		/// Resetting FCurId makes the next AddItem issue "rId1" again.
		/// </summary>
		public void Clear(){
		// Re-Initialise
			FCurId = 0;
			_relationsById = null;
			_relationsById = new Hashtable();
			_idsByRelation = null;
			_idsByRelation = new Hashtable();
		// Clear Items
			int FCount = Count;
			if ( FCount > 0){
				for(int I =0 ; I < FCount ; I++) this[I] = null; // Probably unnecessary,
			}
			_arr.Clear();
		}
		#endregion

		#region Exists
		public bool Exists(string rid) {
			return _relationsById.ContainsKey(rid);
		}
		#endregion

		#region Add
		public void Add(string AId, string AType, string ATarget){
			// Add uses an empty target mode and does not advance FCurId.
			XLSXRelation rel = new XLSXRelation(AId, AType, ATarget, "");
			_arr.Add(rel);
			_relationsById[AId]=rel;
			_idsByRelation[rel] = AId;
		}
		#endregion

		#region AddItem
		/// <summary>
		/// If _idsByRelation already has a key equal to the new relation, that key's id is returned
		/// and nothing is added. Otherwise the counter gives the next id, so the third new item gets
		/// "rId3".
		/// </summary>
		public string AddItem(string AType, string ATarget, string ATargetMode){
			string id;
			XLSXRelation rel = new XLSXRelation("", AType, ATarget, ATargetMode);
			// The lookup relies on XLSXRelation.Equals and GetHashCode, so a relation with the
			// same type, target and mode matches whatever its id.
			if (_idsByRelation.ContainsKey(rel)){
				id = (string)_idsByRelation[rel];
				rel = null;
			}else{
				FCurId+=1;
				id = "rId" + FCurId.ToString();
				rel.Id = id;
				_arr.Add(rel);
				_relationsById[id]=rel;
				_idsByRelation[rel] = id;
			}
			return id;
		}
		#endregion
		#region Store
		public void Store(XmlTextWriter writer)
		{
			// Writes the whole document, including the XML declaration; closing the writer is left
			// to the caller.
			writer.WriteStartDocument();
			writer.WriteStartElement("Relationships");
			writer.WriteAttributeString("xmlns", XMLNS_PRS);
			int FCount = Count;
			if ( FCount > 0){
				for(int I =0 ; I < FCount ; I++){
					XLSXRelation prs = this[I];
					writer.WriteStartElement("Relationship");
					writer.WriteAttributeString("Id", prs.Id);
					writer.WriteAttributeString("Type", prs.RType);
					writer.WriteAttributeString("Target", prs.Target);
					// TargetMode is emitted only when non-empty, and relations registered through
					// Add never have one.
					if (prs.TargetMode != "") writer.WriteAttributeString("TargetMode", prs.TargetMode);
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}
		#endregion
		#endregion

	}
}
