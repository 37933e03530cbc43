/*
 * Describes one store row: a numeric store number, name and address parts, and how many traps it
 * has.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelleMex.Models;

[Table("stores")]
public class Stores
{
    public int store { get; set; }
    public string name { get; set; }
    public string address { get; set; }
    public string suite { get; set; }
    public string city { get; set; }
    public string province { get; set; }
    public int traps { get; set; }
}
