/*
 * Maps string keys to string values on top of DictionaryBase. Item returns an empty string for a
 * missing key instead of throwing, so an absent key and a stored empty value look the same.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class CatalogosCargaCollection: DictionaryBase
    {
        #region Constructors

        public CatalogosCargaCollection() { }
        #endregion

        #region Metodos

        /// <summary>
        /// The Hashtable behind DictionaryBase throws on a null key or on a key that is already
        /// present, so each key can be added only once.
        /// </summary>
        public void Add(string Key, string Value) { Dictionary.Add(Key, Value); }

        public string Item(string Key)
        {
            if (Dictionary.Contains(Key))
                return (string)Dictionary[Key];
            return string.Empty;
        }

        #endregion
    }
}
