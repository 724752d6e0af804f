/*
 * Channel bits marked [Flags]; Default is 0 and bit 0x01 is unused, so for example Ch0|Ch2 is
 * 0x0A.
 */
using System;
using System.ComponentModel;

namespace CalnoRen
{
	[Flags]
	public enum PotentionstatChannels
	{
		Default = 0x0, // Choose the ChannelSelection automatically.
		[Description("Channel 0")] Ch0 = 0x02,
		[Description("Channel 1")] Ch1 = 0x04,
		[Description("Channel 2")] Ch2 = 0x08,
		[Description("Channel 3")] Ch3 = 0x10,
	}

    public enum SE2vsXChannels
    {
        REvsSE2 = 0x00,
        SEvsSE2 = 0X01,
    }
}
