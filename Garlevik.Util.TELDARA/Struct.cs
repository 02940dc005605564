/*
 * Marks a property for Util's byte serializer; Order gives its position in the field sequence,
 * lowest first.
 */
namespace Garlevik
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class StructField : Attribute
    {
        private ushort order;

        public ushort Order
        {
            get
            {
                return this.order;
            }
            set
            {
                this.order = value;
            }
        }
    }
}
