/*
 * Holds ObjectProperty items under one category, identified by an id and display text that are set
 * once in the constructor. The items live in CollectionBase's inner List. Add appends to it, the
 * indexer reads and replaces by position, and Remove deletes a property by its Id.
 */
using System;
using System.Collections;

namespace SLStreamCapture.PropertyGrid
{
    /// <summary>
    /// Категория для пары свойтв
    /// </summary>
    class ObjectCategory : CollectionBase
    {
        private string text;
        private string id;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ObjectCategory(string id, string text)
        {
            this.text = text;
            this.id = id;
        }

        /// <summary>
        /// Добавить новое свойство
        /// </summary>
        public void Add(ObjectProperty Value)
        {
            //добавить свойство
            List.Add(Value);
        }
        public void Remove(string name)
        {
            ObjectProperty p;

            foreach (object o in List)
            {
                p = o as ObjectProperty;
                // The id match ignores case, so "Width" removes a property whose Id is "width". If
                // several Ids match, only the first in list order is removed.
                if (p != null && String.Compare(p.Id, name, true) == 0)
                {
                    List.Remove(p);
                    // Returning right after the removal stops the foreach from advancing over a
                    // list it has just changed, which would throw on the next step. If nothing
                    // matches, the list is left unchanged.
                    return;
                }
            }
        }
        /// <summary>
        /// Имя категории
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
        }
        /// <summary>
        /// Id категории
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
        }
        /// <summary>
        /// Свойства категории
        /// </summary>
        public ObjectProperty this[int index]
        {
            get
            {
                return List[index] as ObjectProperty;
            }
            set
            {
                List[index] = value;
            }
        }

    }
}
