/*
 * Reads and changes the lock state of layers in a drawing's layer table, each method in a
 * transaction of its own. The names from GetLockedLayers can be handed to LockLayers after
 * UnlockAllLayers, so entities on any layer can be changed in between and the earlier lock state
 * comes back afterwards. IsLayerLocked differs in taking an entity's id and reading the working
 * database instead of a given one.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

namespace Layer_Functions
{
    public static class Layer_Handler
    {
        /// <summary>
        /// Names come in table order, with the case they were stored with; the list is empty when
        /// no layer is locked.
        /// </summary>
        public static List<string> GetLockedLayers(Database database)
        {
            var lockedLayers = new List<string>();

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = transaction.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable;
                foreach (ObjectId id in layerTable)
                {
                    LayerTableRecord layer = transaction.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                    if (layer.IsLocked)
                    {
                        lockedLayers.Add(layer.Name);
                    }
                }

                transaction.Commit();
            }
            return lockedLayers;
        }

        /// <summary>
        /// Every layer is opened for write and unlocked, whether or not it was locked.
        /// </summary>
        public static void UnlockAllLayers(Database database)
        {
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = transaction.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable;
                foreach (ObjectId id in layerTable)
                {
                    LayerTableRecord layer = transaction.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;
                    layer.IsLocked = false;
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Locks the layers with these names again.
        /// </summary>
        public static void LockLayers(Database database, List<string> layerNames)
        {
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = transaction.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable;
                // Each name must still be in the table, as the indexer finds the record by name;
                // an empty list changes nothing.
                foreach (string name in layerNames)
                {
                    LayerTableRecord layer = transaction.GetObject(layerTable[name], OpenMode.ForWrite) as LayerTableRecord;
                    layer.IsLocked = true;
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Tells whether the layer of the entity with this id is locked.
        /// </summary>
        public static bool IsLayerLocked(ObjectId id)
        {
            // The id has to belong to the working database, the drawing of the current document,
            // and not to some other database.
            Database database = HostApplicationServices.WorkingDatabase;
            bool isLocked;

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                Entity entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;
                LayerTableRecord layer = transaction.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;
                isLocked = layer.IsLocked;

                transaction.Commit();
            }
            return isLocked;
        }
    }
}
