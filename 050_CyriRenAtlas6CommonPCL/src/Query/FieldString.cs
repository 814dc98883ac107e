/*
 * A Field that holds its value as an object and adds no behaviour of its own. CompanyOperationsAx7
 * uses it for the dataAreaId company filter. The two constructors differ only in parameter order
 * and in the value's declared type.
 */
using System;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true)]
    public class FieldString : Field
    {
        public FieldString(object value, DataSource dataSource, string name) : base(value, dataSource, name)
        {
        }

        //-------------------------------------------
        // Name    : FieldString
        // Purpose : constructor
        // Created : 22/Oct/2013
        //--------------------------------------------
        public FieldString(DataSource dataSource, String name, string value) : base(value, dataSource, name)
        {
        }
    }
}
