// A stand-in of the host's API (Autodesk.AutoCAD.DatabaseServices): a drawing held in memory.
// An ObjectId holds its object, and a transaction hands out the objects themselves, so changes
// take effect at once and nested transactions need nothing of their own.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public struct ObjectId
    {
        internal readonly DBObject Object;

        internal ObjectId(DBObject dbObject)
        {
            Object = dbObject;
        }

        internal static ObjectId AddTo(List<ObjectId> ids, DBObject dbObject)
        {
            var id = new ObjectId(dbObject);
            ids.Add(id);
            return id;
        }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase => Application.DocumentManager.MdiActiveDocument.Database;
    }

    public class Database
    {
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            var layerTable = new LayerTable();
            var blockTable = new BlockTable();
            LayerTableId = new ObjectId(layerTable);
            BlockTableId = new ObjectId(blockTable);
            if (buildDefaultDrawing)
            {
                layerTable.Add(new LayerTableRecord { Name = "0" });
                blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            }
        }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Transaction : System.IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            // The mode is ignored and the object itself is returned, so an entity on a locked
            // layer can be opened and changed for write here, unlike AutoCAD, which refuses to
            // open it for write.
            return id.Object;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Ending without Commit keeps every change here, unlike AutoCAD, which rolls back the
        /// changes of an uncommitted transaction.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class DBObject
    {
        public void UpgradeOpen()
        {
        }

        public void DowngradeOpen()
        {
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable
    {
        readonly List<ObjectId> ids = new List<ObjectId>();

        public ObjectId this[string name] => ids.First(id => IsNamed(id, name));

        public bool Has(string name) => ids.Any(id => IsNamed(id, name));

        // Symbol names are compared without case.
        static bool IsNamed(ObjectId id, string name) => string.Equals(((SymbolTableRecord)id.Object).Name, name, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A second record with a name already present is added here, unlike AutoCAD, which throws.
        /// </summary>
        public ObjectId Add(SymbolTableRecord record) => ObjectId.AddTo(ids, record);

        public IEnumerator GetEnumerator() => ids.GetEnumerator();
    }

    public class LayerTable : SymbolTable
    {
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public bool IsLocked { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";

        readonly List<ObjectId> ids = new List<ObjectId>();

        // Set by the host's part for a block that comes from an external reference.
        public bool IsFromExternalReference { get; set; }

        public ObjectId AppendEntity(Entity entity) => ObjectId.AddTo(ids, entity);

        public IEnumerator GetEnumerator() => ids.GetEnumerator();
    }

    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            BlockTableRecord = blockTableRecord;
        }

        public ObjectId BlockTableRecord { get; }
        public AttributeCollection AttributeCollection { get; } = new AttributeCollection();
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
    }

    public class AttributeCollection : IEnumerable
    {
        readonly List<ObjectId> ids = new List<ObjectId>();

        public ObjectId AppendAttribute(AttributeReference attribute) => ObjectId.AddTo(ids, attribute);

        public IEnumerator GetEnumerator() => ids.GetEnumerator();
    }
}
