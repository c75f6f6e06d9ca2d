using System;

using Autodesk.AutoCAD.DatabaseServices;

namespace Block_Functions
{
    public static class Block_Handler
    {
        /// <summary>
        /// Returns the text of the block reference's attribute with this tag, or null when it has none.
        /// Tags are compared without case, as the host keeps them upper case.
        /// </summary>
        public static string GetAttribute(ObjectId blockReferenceId, string tag)
        {
            Database database = HostApplicationServices.WorkingDatabase;
            string value = null;

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockReference blockRef = transaction.GetObject(blockReferenceId, OpenMode.ForRead) as BlockReference;
                foreach (ObjectId id in blockRef.AttributeCollection)
                {
                    AttributeReference attribute = transaction.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    if (string.Equals(attribute.Tag, tag, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = attribute.TextString;
                        break;
                    }
                }

                transaction.Commit();
            }
            return value;
        }
    }
}
