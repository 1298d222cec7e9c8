/*
 * SQLite row type for the old map table. MapDBMigration looks rows up by objectId, and
 * currentStateId is used as an index into an entry's States list.
 */
using SQLite4Unity3d;

namespace Valroren.Fixtures
{
	public class MapElement 
	{
		private readonly string TO_STRING_TEMPLATE = "[MapElement: Id={0}, name={1}, objectId={2}, currentStateId={3}]";

		public MapElement ()
		{
			
		}
			
		[PrimaryKey, AutoIncrement]
		public int 		id 			{ get; set; }
		public string 	name 		{ get; set; }
		public string 	objectId 	{ get; set; }
		public int 		currentStateId { get; set; }

		public override string ToString ()
		{
			return string.Format (TO_STRING_TEMPLATE, 
				id,
				name,
				objectId,
				currentStateId
			);
		}
	}

}
