/*
 * Sealed, data-free marker attribute; SimpleGameManagerBase tags its fixed-value overrides with
 * it.
 */
using System;

namespace GameReaderCommon
{
    public sealed class NotAvailableAttribute : Attribute
    {
        public NotAvailableAttribute()
        {
        }
    }
}
