/*
 * Maps job names to the parameterless constructors of registered types and creates jobs by
 * invoking them, ignoring anything after the first space in a requested name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft;

namespace Dralevio.Longinus.Client.Net {
   public class k_TypeBasedClientJobCreator : ITypeBasedClientJobCreator {
      #region Members

      /// <summary>
      /// Keys are compared with the default, case-sensitive string comparer.
      /// </summary>
      IDictionary<String, ConstructorInfo> mk_JobTable;

      #endregion

      #region Construction

      public k_TypeBasedClientJobCreator() {
         mk_JobTable = new Dictionary<String, ConstructorInfo>();
      }

      #endregion

      #region IClientJobCreator Members

      public String[] SupportedJobs {
         get {
            List<String> lk_SupportedNames = new List<string>(mk_JobTable.Keys);
            return lk_SupportedNames.ToArray();
         }
      }

      public Boolean IsSupported(String as_Name) {
         // Example: "JobResult job-idx=3" is looked up as "JobResult"; a null name throws.
         return mk_JobTable.ContainsKey(as_Name.Split(' ')[0]);
      }

      public IClientJob Create(String as_Name) {
         // Accept the command name only, not the arguments
         Int32 li_IndexOfSpace = as_Name.IndexOf(' ');
         if (li_IndexOfSpace >= 0)
            as_Name = as_Name.Substring(0, li_IndexOfSpace);

         ConstructorInfo lk_Constructor;
         if (!mk_JobTable.TryGetValue(as_Name, out lk_Constructor))
            return null;

         // Returns null when the registered type does not implement IClientJob.
         return lk_Constructor.Invoke(null) as IClientJob;
      }

      #endregion

      #region ITypeBasedClientJobCreator Members

      public Boolean AddJobType(String as_Name, Type ak_Type) {
         ConstructorInfo lk_TestExists;
         // An existing name returns false without replacing the earlier type.
         if (mk_JobTable.TryGetValue(as_Name, out lk_TestExists))
            return false;

         ConstructorInfo lk_Constructor = ak_Type.GetConstructor(Type.EmptyTypes);
         // A type without a public parameterless constructor is rejected here, before the table is
         // changed.
         Microsoft.Requires.Argument(lk_Constructor != null, "ak_Type", "A class with a default contructor required");
         mk_JobTable.Add(as_Name, lk_Constructor);
         return true;
      }

      public Boolean RemoveJobType(String as_Name) {
         return mk_JobTable.Remove(as_Name);
      }

      #endregion
   }
}
