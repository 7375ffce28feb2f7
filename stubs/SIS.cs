// A plain stand-in for the in-app billing database: nothing is ever purchased here.
namespace SIS {
	public static class DBManager {
		public static bool isPurchased (string id) { return false; }
	}
}
