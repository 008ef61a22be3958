//converts a time span to a short duration literal

using System.Collections.Generic;

public sealed class DurationConverter : Animation.Splash.ConverterHost<DurationConverter> {
    /// <summary>
    /// The input must be a TimeSpan, since any other type fails the cast. A span of at least one
    /// hour gives "Hh. Mm", with minutes rounded up when the seconds exceed 30; for example,
    /// 2:15:45 gives "2h. 16m".
    /// </summary>
    public override object Convert(object input, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      System.TimeSpan value=(System.TimeSpan)input; 
      
      System.Text.StringBuilder builder=new System.Text.StringBuilder();

      var totalHours=(int)(System.Math.Floor(value.TotalHours));
      if (totalHours>0  )
      {
        builder.Append(totalHours.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
        builder.Append("h. ");
        
        totalHours=value.Minutes;
        // With 59 minutes and more than 30 seconds, this produces "60m" and nothing is carried
        // into the hour.
        if(value.Seconds>30){totalHours++;}
		builder.Append(totalHours.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
        builder.Append('m');
        return builder.ToString();
      }
       
      
      
      // This is reached only under one hour, so Minutes is the whole minute count; for example,
      // 0:05:07 gives "5m 7s".
      totalHours=value.Minutes;
      if  ( totalHours>0 )
      {
        builder.Append(totalHours.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
        builder.Append("m ");
        
		builder.Append(value.Seconds.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
        builder.Append('s');
        return builder.ToString();
      }


        // Spans under one minute, including zero, give seconds only, so zero gives "0s".
        builder.Append(value.Seconds.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
        builder.Append('s');
        return builder.ToString();    }
  }
