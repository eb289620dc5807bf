/*
 * Holds default OzML voicemail scripts and a greeting text as string constants. One script records
 * a caller's message. The other runs a one-digit menu where the mailbox owner hears new or old
 * messages or records a new greeting. The $-prefixed tokens are literal text in these strings, and
 * nothing in this class fills them in.
 */
namespace VELVENIXCommon.Model.Config
{
    public class VoiceMailDefaultOzmlScripts
    {
        /// <summary>
        /// Whatever replaces $greetingmessagemode runs first, then a two-unit delay and a beep.
        /// Recording then stops on Inactivity='5' or when any digit, star or hash key is pressed.
        /// </summary>
        public const string RecordOzml =
            @"
<OzML>
    $greetingmessagemode
	<Delay>2</Delay>
	<Beep></Beep>
	<Record RecordPath='$recordpath' Format='$format' Inactivity='5' FinishDigits='1234567890*#'></Record>
    <Speak>Your message has been saved.</Speak>
</OzML>";

        /// <summary>
        /// The outer menu repeats and reads one digit. Key 1 plays each new message, then moves it
        /// to $oldmessagepath, so it is listed under key 2 afterwards. Key 2 plays each old message
        /// and offers a timed prompt to delete it with 1. Key 3 records over $greetingmessage.
        /// </summary>
        public const string PlayOzml =
            @"
<OzML>
    <UserInput repeat='true' digits='1'>
        <InitialCommands>
            <Speak>This is the voicemail of user $username .</Speak>
            <Speak>To listen to your new messages, press 1.</Speak>
            <Delay>1</Delay>
            <Speak>To listen to your old messages, press 2.</Speak>
            <Delay>1</Delay>
            <Speak>To record a new greeting message, press 3.</Speak>
            <Delay>2</Delay>
        </InitialCommands>
        <Inputs>
            <Input key='1'>
                <ForEach source='voicemails'>
                    <Speak>This voicemail has been recorded at $item.date from $item.from .</Speak>
                    <Play>$item.message</Play>
                    <MoveFile SourceFile='$item.message' TargetDirectory='$oldmessagepath'></MoveFile>
                </ForEach>
                <Speak>You have no new messages.</Speak>
            </Input>
            <Input key='2'>
                <ForEach source='oldvoicemails'>
                    <Speak>This voicemail has been recorded at $item.date from $item.from .</Speak>
                    <Play>$item.message</Play>
                    <UserInput digits='1' timeout='3'>
                        <InitialCommands>
                            <Speak>To delete this message, press 1.</Speak>
                        </InitialCommands>
                        <Inputs>
                            <Input key='1'>
                                <DeleteFile>$item.message</DeleteFile>
                            </Input>
                        </Inputs>
                    </UserInput>
                </ForEach>
                <Speak>End of old messages.</Speak>
            </Input>
            <Input key='3'>
                <Speak>Your new greeting message will be recorded. The recording will start after the beep.</Speak>
                <Delay>1</Delay>
	            <Beep></Beep>
	            <Record RecordPath='$greetingmessage' Format='$format' Inactivity='5' FinishDigits='1234567890*#'></Record>
                <Speak>Your new greeting message has been saved.</Speak>
            </Input>
        </Inputs>
    </UserInput>
</OzML>        
";

        /// <summary>
        /// This is a plain sentence, not OzML markup, and it carries one $callee token.
        /// </summary>
        public const string GreetingMessage =
            @"You have reached the voicemail of $callee. Please leave a message after the beep.";
    }
}
