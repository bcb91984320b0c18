/*
 * An attribute that gives a direction class its menu and file names, falling back to the name of
 * the public type field when either is left null, so type must be set before such a read.
 */
using System;

namespace DirectorSystem
{
    public class CreateDirectionMenuAttribute : Attribute
    {
        private string menuName;
        private string fileName;

        public string MenuName => menuName ?? type.Name;
        public string FileName => fileName ?? type.Name;

        public Type type;

        public CreateDirectionMenuAttribute(string menuName = null, string fileName = null)
        {
            this.menuName = menuName;
            this.fileName = fileName;
        }
    }
}
