/*
 * Holds one device folder as recorded during traversal: its name, id, parent id, and an options
 * value copied from the native folder info.
 */
namespace ZALRELIN.Device.Symbian
{
    public class PIMFolder
    {
        public PIMFolder()
        {
            this.Name = string.Empty;
        }

        public PIMFolder(int id, string name, int parentId)
        {
            this.Id = id;
            this.Name = name;
            this.ParentId = parentId;
        }

        public string Name { get; set; }
        public int Id { get; set; }
        public int ParentId { get; set; }

        /// <summary>
        /// The R-W mode defined in CA_FOLDER_INFO2
        /// </summary>
        public int AccessAuthority { get; set; }
    }
}
