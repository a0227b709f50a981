/*
 * A metadata leaf that carries the .NET type of its value.
 */
using System;

namespace Sage.PL.Common.Metadata.API.Metadata
{
    public class SimpleDataMetadata : DataMetadata
    {
        public Type Type { get; set; }
    }
}
