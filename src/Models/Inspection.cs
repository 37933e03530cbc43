/*
 * Defines the inspection row that sqlite-net maps to the inspection table, one column per property
 * with a matching name. A record is keyed by cleaningID and collects store, trap, cleaning
 * outcome, FOG readings, repair and deficiency checks, location, image and notes. Every column is
 * text except inspected, which holds a DateTime.
 */
using SQLite;

namespace WelleMex.Models;


[Table("inspection")]
public class Inspection
{
    /// <summary>
    /// Must be unique: AppRepository looks rows up, updates and deletes them by this value, and a
    /// duplicate insert fails.
    /// </summary>
    [PrimaryKey] public string cleaningID { get; set; } = String.Empty;
    /// <summary>
    /// The empty-string initializers apply only to objects built in code; rows written by raw SQL
    /// that skip a column still hold NULL there.
    /// </summary>
    public string username { get; set; } = String.Empty;
    public string store { get; set; } = String.Empty;
    public string trapNumber { get; set; } = String.Empty;
    public string cleaned { get; set; } = String.Empty;
    public string cleanedReason { get; set; } = String.Empty;
    public DateTime inspected { get; set; } 
    public string fog { get; set; } = String.Empty;
    public string water { get; set; } = String.Empty;
    public string fats { get; set; } = String.Empty;
    public string dataEntered { get; set; } = String.Empty;
    public string notEnteredReason { get; set; } = String.Empty;

    public string pests { get; set; } = String.Empty;
    public string debrisCleaned { get; set; } = String.Empty;
    public string trapLid { get; set; } = String.Empty;
    public string alarmDoor { get; set;} = String.Empty;

    public string baffle { get; set; } = String.Empty;
    public string flowPlate { get; set; } = String.Empty;
    public string gasket { get; set; } = String.Empty;
    public string interceptorBody { get; set; } = String.Empty;
    public string lid { get; set; } = String.Empty;
    public string lidFastener { get; set; } = String.Empty;
    public string outletCap { get; set; } = String.Empty;
    public string drainsFlowing { get; set; } = String.Empty;
    public string otherDeficiency { get; set; } = String.Empty;

    public string latitude { get; set;} = String.Empty;
    public string longitude { get; set;} = String.Empty;
    public string notes { get; set;} = String.Empty;
    public string imageData { get; set; } = String.Empty;

    public string platform { get; set; } = String.Empty;

    public string pestsBefore { get; set; } = String.Empty;
    public string pestsAfter { get; set; } = String.Empty;

}
