/*
 * Combines an ordered list of job creators into one: supported names are concatenated, and lookup
 * and creation go to the first creator that accepts the name.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Net {
   public class k_ProxyClientJobCreator : IProxyClientJobCreator {
      #region Members

      IList<IClientJobCreator> mk_JobCreators;

      #endregion

      #region Construction

      public k_ProxyClientJobCreator() {
         mk_JobCreators = new List<IClientJobCreator>();
      }

      #endregion

      #region IClientJobCreator Members

      /// <summary>
      /// Duplicates are kept when two creators support the same name.
      /// </summary>
      public String[] SupportedJobs {
         get {
            List<String> lk_Supported = new List<String>();
            foreach (IClientJobCreator lk_JobCreator in mk_JobCreators)
               lk_Supported.AddRange(lk_JobCreator.SupportedJobs);

            return lk_Supported.ToArray();
         }
      }

      public IClientJob Create(String as_Name) {
         // The order of AddJobCreator decides which creator wins for a shared name; null is
         // returned when none accepts it.
         foreach (IClientJobCreator lk_JobCreator in mk_JobCreators) {
            if (lk_JobCreator.IsSupported(as_Name))
               return lk_JobCreator.Create(as_Name);
         }
         return null;
      }

      public Boolean IsSupported(String as_Name) {
         foreach (IClientJobCreator lk_JobCreator in mk_JobCreators) {
            if (lk_JobCreator.IsSupported(as_Name))
               return true;
         }
         return false;
      }

      #endregion

      /// <summary>
      /// Adding the same creator twice makes RemoveJobCreator drop only the first occurrence.
      /// </summary>
      public void AddJobCreator(IClientJobCreator ak_JobCreator) {
         mk_JobCreators.Add(ak_JobCreator);
      }

      public Boolean RemoveJobCreator(IClientJobCreator ak_JobCreator) {
         return mk_JobCreators.Remove(ak_JobCreator);
      }
   }
}
