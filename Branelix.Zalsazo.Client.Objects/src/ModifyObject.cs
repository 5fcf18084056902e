using System;
using System.Reflection;
using log4net;

namespace Branelix.Zalsazo.Client.Objects
{
    public abstract class ModifyObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected abstract void Save_(bool visualEditor);
        protected abstract void ApplyUserChanges_();
        
        public int Id { get; set; }
        public void Save(bool visualEditor)
        {
            // Editor changes are taken over and synchronized before the subclass stores the
            // record.
            if (visualEditor) ApplyUserChanges();
            Save_(visualEditor);
        }

        public String NewTitle = "";
        public String ChangeTitle = "";
        public String Title = "";

        public ModifyObject(int id)
        {
            Id = id;
            // Runs before any derived constructor body.
            Init();
        }

        public ModifyObject()
        {
            Init();
        }

        protected virtual void Init()
        {
        }

        public void ApplyUserChanges()
        {
            // The editor's data (DatObj) copies its cells into the rows first, by name, as this
            // assembly does not know its type; then the subclass reads the rows. Its type must
            // declare a public parameterless instance method with exactly this name, looked up at
            // run time; without it the lookup yields null and the call below throws.
            MethodInfo mi = DatObj.GetType().GetMethod("Synchonize");
            mi.Invoke(DatObj, null);
            ApplyUserChanges_();
        }

        protected virtual void InitEditFormat()
        {
        }

        public object DatObj { get; set; }
    }
}
