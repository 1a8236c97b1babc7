/*
 * Declares marker attributes named like the common data-annotation ones, each allowed only on
 * properties. None of them has any behaviour. MinLength and MaxLength drop their constructor
 * argument, so the limit cannot be read back by reflection. Display holds a Name and a Prompt.
 */
using System;


namespace TelleDex.ApiModels
{
    #region Annotations
    #region Data Validation Annotations
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EmailAddressAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MinLengthAttribute : Attribute
    {
        public MinLengthAttribute(int n)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public MaxLengthAttribute(int n)
        {

        }
    }


    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayAttribute : Attribute
    {
        public string Name { get; set; }
        public string Prompt { get; set; }
    }
    #endregion
    #region Admin Page Scaffolding Annotations
    [AttributeUsage(AttributeTargets.Property)]
    public class ShowInIndexAttribute : Attribute
    {
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class DateWithTimeAttribute : Attribute
    {
    }
    #endregion
    #endregion
}
