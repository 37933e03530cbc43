/*
 * Holds a user's name and PIN as one row of the user table.
 */
namespace WelleMex.Models;


[SQLite.Table("user")]
public class User
{
    public string name { get; set; }
    public string pin { get; set; }

}
