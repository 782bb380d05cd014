/*
 * Each test opens a Session, which joins the protocol and its SerialPortServer to a Device on the
 * other end of a pty pair, drives one job and then takes the Recorder's reports in turn. The
 * device answers each frame as it arrives, so the reports come in the order the frames were sent.
 * A read report reads "read <id> <content>" and a write report reads "write <id> <status> <data>".
 */
using System;
using System.Linq;
using GARBENEX.Configure.Model;
using Xunit;

namespace GARBENEX.Configure.Tests
{
    /// <summary>
    /// One test a job of the window, against the device stand-in
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void PasswordCheckAcceptsTheRightPasswordAndRefusesAWrongOne()
        {
            using (Session session = new Session())
            {
                // The device starts with password "000000", and 001 with a value sets the
                // password, so this frame is accepted and leaves the password as it was.
                session.Write("001", "*000000,001,000000#");
                Assert.Equal("write 001 True ", session.Listener.Next());
                // The header 111111 does not match the device's password, so it answers ERROR. The
                // report ends in an empty data part because no text came before the frame.
                session.Write("001", "*111111,001,111111#");
                Assert.Equal("write 001 False ", session.Listener.Next());
            }
        }

        [Fact]
        public void ReadAllReportsEachSettingEndingAt021()
        {
            using (Session session = new Session())
            {
                session.Config.ReadConfig();
                // ReadConfig sends ten frames and each answer gives one read report. The second
                // word of each report is the ID.
                String[] ids = Enumerable.Range(0, 10).Select(i => session.Listener.Next().Split(' ')[1]).ToArray();
                Assert.Equal(new[] { "003", "004", "005", "008", "011", "015", "018", "019", "020", "021" }, ids);
                // Index 1 of CommandList is 003 and index 11 is 021, following CommandIDs. Handle
                // stores the whole answer frame, including the password header, as the content.
                Assert.Equal("*000000,003,25,-5,90,10,60#", session.Config.CommandList[1].CommandContent);
                Assert.Equal("*000000,021,30,0,80,20,370#", session.Config.CommandList[11].CommandContent);
            }
        }

        [Fact]
        public void ReadOneReportsItsValues()
        {
            using (Session session = new Session())
            {
                session.Config.ReadConfig("005");
                Assert.Equal("read 005 *000000,005,1#", session.Listener.Next());
            }
        }

        [Fact]
        public void WriteOneIsAcceptedAndReadsBack()
        {
            using (Session session = new Session())
            {
                // WriteConfig puts Password "000000" in the place of the $$$$$$ mark, so the
                // header matches. The device then replaces its stored 003 value, which the read
                // that follows returns.
                session.Write("003", "*$$$$$$,003,30,-10,80,20,30#");
                Assert.Equal("write 003 True ", session.Listener.Next());
                session.Config.ReadConfig("003");
                Assert.Equal("read 003 *000000,003,30,-10,80,20,30#", session.Listener.Next());
            }
        }

        [Fact]
        public void WriteAllSendsTheFirstTwelveWithTheNewPassword()
        {
            // These are in CommandList order, indexes 0 to 11, and each one keeps the password
            // mark.
            String[] contents =
            {
                "*$$$$$$,001,123456#", "*$$$$$$,003,25,-5,90,10,60#", "*$$$$$$,004,380,10#", "*$$$$$$,005,3#",
                "*$$$$$$,006,26,12,13,10,00,00#", "*$$$$$$,008,1000000#", "*$$$$$$,011,apn,user,pass#",
                "*$$$$$$,015,1,localhost,9000#", "*$$$$$$,018,20#", "*$$$$$$,019,0#", "*$$$$$$,020,1,5550100#",
                "*$$$$$$,021,30,0,80,20,370#",
            };
            using (Session session = new Session())
            {
                for (Int32 i = 0; i <= 11; i++)
                {
                    String commandID = session.Config.CommandList[i].CommandID;
                    session.Write(commandID, contents[i]);
                    Assert.Equal("write " + commandID + " True ", session.Listener.Next());
                    // Once 001 is accepted, the device's password is 123456. Config.Password must
                    // change before the next frame, or every later write would come back ERROR.
                    if (commandID == "001") { session.Config.Password = "123456"; }
                }
            }
        }

        [Fact]
        public void SaveLogHandsOnTheDeviceLog()
        {
            using (Session session = new Session())
            {
                // This read puts "018 read" in the device's log. Index 14 is 999, whose frame the
                // constructor set. The device writes its log before the answer frame, so Analysis
                // hands that text on as data.
                session.Config.ReadConfig("018");
                session.Listener.Next();
                session.Config.WriteConfig(session.Config.CommandList[14]);
                Assert.Equal("write 999 True 018 read\n", session.Listener.Next());
            }
        }

        [Fact]
        public void InitializeIsAnswered()
        {
            using (Session session = new Session())
            {
                // FFF arms the device, and #DO then resets its values and password and answers
                // "CMD OK03". That text holds no '*', so Analysis reports nothing and the test
                // looks in the raw Buffer.
                session.SerialPort.Write("FFF");
                session.SerialPort.Write("#DO");
                Assert.True(session.WaitForBuffer("CMD OK03"));
            }
        }

        [Fact]
        public void CustomCommandGoesOutAsTyped()
        {
            using (Session session = new Session())
            {
                // WriteConfig sends any non-empty content as it is, and this one has no password
                // mark. Its answer is matched by ID 018 in CommandList, so it comes back as a read
                // report.
                Command command = new Command();
                command.CommandID = "";
                command.ModifyCommandContent("*000000,018#");
                command.IsResponse = false;
                session.Config.WriteConfig(command);
                Assert.Equal("read 018 *000000,018,30#", session.Listener.Next());
            }
        }
    }
}
