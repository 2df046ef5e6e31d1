/*
 * Flat entity read and written through the UUG set of DB; each property maps to one column, and no
 * relationships are declared.
 */
using System;

namespace SyneLin.Models
{
    /// <summary>
    /// No key attribute is given, so EF Core's naming convention takes the property named id as the
    /// primary key, matching without regard to case. These rows are therefore tracked and can be
    /// saved.
    /// </summary>
    public class UUG_Model
    {
        /// <summary>
        /// A string key is not generated by EF Core by default, so it must be set before a new row
        /// is added.
        /// </summary>
        public string            id                 { get; set; }               
        public bool              is_legal           { get; set; }               
        public string            personal_account   { get; set; }               
        public string            legal_title        { get; set; }               
        public string            legal_address      { get; set; }               
        public string            phone              { get; set; }               
        public string            email              { get; set; }               
        public bool              status             { get; set; }               
        public string            sn                 { get; set; }               
        /// <summary>
        /// DateTime fields are non-nullable value types, so a NULL in any of their columns makes
        /// reading the row throw.
        /// </summary>
        public DateTime          created_at         { get; set; }               
        public DateTime          last_connected     { get; set; }               
        public string            device_type        { get; set; }               
        public string            size_type          { get; set; }               
        public string            adapter_sn         { get; set; }               
        public DateTime          reg_date           { get; set; }               
        /// <summary>
        /// Readings here are float, while the archive views use double, so copying values between
        /// them keeps only about seven significant digits.
        /// </summary>
        public float             volume             { get; set; }               
        public float             work_volume        { get; set; }               
        public Int32             all_time           { get; set; }               
        public Int32             verify_time        { get; set; }               
        public Int32             Device_bat_time    { get; set; }               
        public float             correction         { get; set; }               
        public float             z                  { get; set; }               
        public float             temperature        { get; set; }               
        /// <summary>
        /// pressure is an integer here but a double in Arc_Day_View_Model, so converting a daily
        /// value to it drops any fractional part.
        /// </summary>
        public Int32             pressure           { get; set; }               
        public float             flow               { get; set; }               
        public DateTime          date_time          { get; set; }               
        public Int32             time_zone          { get; set; }               
        public string            gas_day            { get; set; }               
        public Int32             version            { get; set; }               
        public string            ip                 { get; set; }               
        public Int32             port               { get; set; }               
        public Int32             Adapter_bat_time   { get; set; }               
        public float             voltage            { get; set; }               
        public Int32             sending_frequency  { get; set; }               
    }
}
