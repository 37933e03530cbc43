// Starts the app on the phone stand-in and runs typed commands from standard input, one a line.
using PhoneHost;

var phone = new Phone(
    Environment.GetEnvironmentVariable("PHONE_DATA_DIR") ?? "phone-data",
    Environment.GetEnvironmentVariable("PHONE_LOCATION"),
    Environment.GetEnvironmentVariable("PHONE_PHOTO"));
Console.Write(phone.Start());
while (Console.ReadLine() is { } line)
{
    if (line.Trim().Length > 0)
        Console.Write(phone.Do(line));
}
