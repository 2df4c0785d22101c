/*
 * Checks a few small shared pieces: byte-size formatting, the type DriveInfoData reports, the
 * table row comparer, and NotificationService when it is written to from several threads while it
 * is read.
 */
using Jalveren.Components.TableWrapper;

namespace Jalveren.Tests;

public class CoreTypesTests
{
    /// <summary>
    /// 1023 stays in bytes because it is below 1024, while 1536 / 1024 = 1.5 gives "1.5 KB".
    /// </summary>
    [Theory]
    [InlineData(1023, "1023 B")]
    [InlineData(1536, "1.5 KB")]
    public void ByteToStringFormatUsesPowersOf1024WithOneDecimal(long bytes, string expected)
    {
        Assert.Equal(expected, Helper.ByteToStringFormat(bytes));
    }

    [Fact]
    public void DrivesBuiltByInitializerAreLocalAndNetworkDrivesKeepTheirType()
    {
        // Built with an initializer and no type given, a drive reports LocalDrive.
        Assert.Equal(DriveInfoType.LocalDrive, new DriveInfoData { Name = "/", Path = "/" }.DriveInfoType);
        var network = new DriveInfoData("//host/share", "/mnt/share", new NetworkDriveData(), DriveInfoType.NetworkDrive);
        Assert.Equal(DriveInfoType.NetworkDrive, network.DriveInfoType);
    }

    [Fact]
    public void TableRowsAreTheSameWhenDriveAndPathMatch()
    {
        // Rows match on Drive and Path alone, so the differing Name and Size do not matter. A
        // HashSet using this comparer keeps only one of the two rows.
        var comparer = new TableWrapperDataComparer();
        var row = new TableWrapperData { Drive = "/", Path = "/a/b.txt", Name = "b.txt", Size = 10 };

        Assert.True(comparer.Equals(row, new TableWrapperData { Drive = "/", Path = "/a/b.txt" }));
        Assert.False(comparer.Equals(row, new TableWrapperData { Drive = "/mnt", Path = "/a/b.txt" }));
        Assert.False(comparer.Equals(row, new TableWrapperData { Drive = "/", Path = "/a/c.txt" }));
        var set = new HashSet<TableWrapperData>(new[] { row, new TableWrapperData { Drive = "/", Path = "/a/b.txt" } }, comparer);
        Assert.Single(set);
    }

    [Fact]
    public void NotificationsAddedFromSeveralThreadsAllShowAndLeaveWhileTheListIsRead()
    {
        var text = "notification " + Guid.NewGuid();
        // A Guid in the text keeps notifications from other tests out of the count. All 500
        // concurrent adds must be kept.
        Parallel.For(0, 500, _ => NotificationService.Add(NotificationTypes.Warning, text));
        Assert.Equal(500, NotificationService.Notifications.Count(notification => notification.Text == text));

        // What App's render does, while the timers take them out after five seconds.
        var shown = 1;
        // Reads the shared list over and over, for at most 20 seconds, until none of these
        // notifications is left. The test passes only if reading the list while the timers remove
        // entries never throws.
        for (var end = DateTime.Now.AddSeconds(20); shown > 0 && DateTime.Now < end; )
        {
            shown = 0;
            foreach (var notification in NotificationService.Notifications)
            {
                shown += notification.Text == text ? 1 : 0;
            }
        }
        Assert.Equal(0, shown);
    }
}
