/*
 * Converts comma-separated device text reports shaped like "Name: header, ..., position, ...,
 * timestamp" into LocationReport objects that hold a TripReport, an InfoReport or a MainReport.
 * Parse first picks a LanguageFile from LanguageFilesToUse by matching message words against entry
 * values. GetReportType then classifies the message from entries of that file and from fixed
 * English phrases, and a type-specific regular expression copies its named groups into the report,
 * with looser patterns and an info report as fallbacks when matching fails. The chosen language
 * file, the last Match and the last zone value stay on the instance between calls, so
 * GetFieldValue and AdditionalParam reflect the latest Parse, and LanguageFilesToUse must be set
 * before the first call. Other public helpers read firmware version replies, status fields, place
 * lists, cloud ids, analog calibration replies and a '#'/'+' delimited byte payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;
using System.Globalization;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// Parse overwrites the fields match and _htLanguageFile on every call, and GetReportType can
    /// overwrite nAdditionalParam, so anything read after a call belongs to the latest message. The
    /// compiled patterns are static and shared by all instances.
    /// </summary>
    public class ReportParser
    {
        #region Member Variables

        /// <summary>
        /// Trip summary pattern. After Name and Header comes an optional DriverInfo field, then a
        /// start block and an end block, each with a time in H:mm or H:mm:ss form, an optional
        /// "distance unit bearing word" part, up to four landmark pieces (the fourth is two
        /// uppercase letters), latitude and longitude. Then come trip time, trip distance with
        /// unit, maximum and average speed with units, idle time and the closing timestamp. Each
        /// [^,]*? skips text up to the value, so field labels may come before values.
        /// </summary>
        private const string kTripReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (?:(?<DriverInfo>[^,]*?), )?[^,]*?(?<StartTime>[0-2]?\d:[0-5]?\d(:?([0-5]?\d))) (?:(?<StartDist>\d{1,4}\.\d{1,4}) (?<StartDistUnit>[A-Za-z]*?) (?<StartBearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?(?<Landmark>(?<StartLD>[^,]*?), (?:(?<StartLD2>[^,]*?), )?(?:(?<StartLD3>[^,]*?), )?(?:(?<StartLD4>[A-Z]{2}), )?)(?<StartLat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<StartLong>-?[1-8]?\d{1,2}\.\d{1,6}),[^,]*?(?<EndTime>[0-2]?\d:[0-5]?\d(:?([0-5]?\d))) (?:(?<EndDist>\d{1,4}\.\d{1,4}) (?<EndDistUnit>[A-Za-z]*?) (?<EndBrng>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?(?<Landmark>(?<EndLD>[^,]*?), (?:(?<EndLD2>[^,]*?), )?(?:(?<EndLD3>[^,]*?), )?(?:(?<EndLD4>[A-Z]{2}), )?)(?<EndLat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<EndLong>-?[1-8]?\d{1,2}\.\d{1,6}),[^,]*?(?<TripTime>\d{1,2}:[0-5]?\d),[^,]*?(?<TripDist>\d{1,4}\.\d{1,3}) (?<TripDistUnit>[^,]*?),[^,]*?(?<MaxSpd>\d{1,3}) (?<MaxSpdUnit>[^,]*?),[^,]*?(?<AvgSpd>\d{1,3}) (?<AvgSpdUnit>[^,]*?),[^,]*?(?<IdleTime>\d{1,5}:[0-5]?\d),[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        private const string kAccellReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?(?:, [^,]*?){0,2}?), (?:(?<Dist>\d{1,4}\.\d{2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) (?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?), )?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d \w{3} [1-3]?\d)";

        /// <summary>
        /// Generic pattern with two optional fields, Analog and IgnOn, between the header and the
        /// distance part; speeds may carry up to two decimals. Parse switches to it when a matched
        /// header's second comma piece holds a colon, so that "label: value" item lands in the
        /// Analog group, and also when the earlier match failed.
        /// </summary>
        private const string kGenericReportWithAnalog = @"^(?<Name>[^:]*?): (?<Header>[^,]*?(?:, [^,]*?){0,2}?), (?:(?<Analog>[^,]*?), )?(?:(?<IgnOn>[^,]*?), )?(?:(?<Dist>\d{1,4}\.\d{2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?), )?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d+(\.\d{1,2})?) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Temperature alarm pattern. TEMPSENSOR_ALARM_LITERAL and TEMPSENSOR_LITERAL are replaced
        /// by the configured literals before use, so that text acts as regex syntax. The header
        /// must hold the alarm literal, a "literal:value" field and an event field that contains no
        /// period and ends with a comma.
        /// </summary>
        private const string kGenericReportWithTempSensor = @"^(?<Name>[^:]*?): (?<Header>[^,]*?, (?<TempSensor>(TEMPSENSOR_ALARM_LITERAL)), (?<TempValue>(TEMPSENSOR_LITERAL):[^,]*?), (?<TempEvent>[^.]*?),) (?:(?<Dist>\d{1,4}\.\d{2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?), )?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d+(\.\d{1,2})?) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Base layout shared by most patterns: "Name: Header, " where Header may take up to two
        /// more comma pieces; an optional "distance unit bearing word" part; landmark pieces LD1,
        /// LD2, LD3 and a two-letter CCode, each ending in ", "; latitude with at most two integer
        /// digits and longitude with at most three; then either "direction ... speed unit, " or one
        /// OldPos field; an optional "n.nnn G" value; and a timestamp of time, a three-letter word
        /// read as a month, and a day. The lazy header ends at the earliest comma after which the
        /// rest still fits.
        /// </summary>
        private const string kGenericReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?(?:, [^,]*?){0,2}?), ?(?:(?<Dist>\d{1,4}\.\d{2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?), )?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d+(\.\d{1,2})?) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        private const string kBaseMainReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), ?(?:(?:(?<AdditionalInfo>[^,]*?), )?(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Re-match pattern for TripStart. Unlike the generic pattern it allows one AdditionalInfo
        /// field before the distance part, makes the whole distance part optional, accepts a bare
        /// "." as distance and expects no space after the LD2 comma; speeds must be whole numbers
        /// of up to three digits.
        /// </summary>
        private const string kTripStartReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), ?(?:(?:(?<AdditionalInfo>[^,]*?), )?(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Same text as kTripStartReport; Parse uses it to re-match MotionAlarm messages.
        /// </summary>
        private const string kMotionAlarmReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), ?(?:(?:(?<AdditionalInfo>[^,]*?), )?(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Same text as kTripStartReport; used to re-match Speed messages that did not become
        /// SpeedStart.
        /// </summary>
        private const string kSpeedLimitReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), ?(?:(?:(?<AdditionalInfo>[^,]*?), )?(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Same text as kTripStartReport; the first attempt for Power messages.
        /// </summary>
        private const string kLowPowerReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), ?(?:(?:(?<AdditionalInfo>[^,]*?), )?(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Second attempt for Power messages: like kLowPowerReport but with a further header field,
        /// Header2, before the optional AdditionalInfo.
        /// </summary>
        private const string kLowPowerReport2 = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (?<Header2>[^,]*?), ?(?:(?:(?<AdditionalInfo>[^,]*?), )?(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// IdleStart pattern. After the header comma comes an optional IdleAnalog part " label:
        /// value[ unit]," whose value needs a decimal point, for example " A1: 12.5 V,", then a
        /// required AdditionalInfo field and the base layout.
        /// </summary>
        private const string kIdleStartReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?),(?<IdleAnalog> [^:]+: (?<AnalogValue>\d*\.\d{1,4}?)(?<AnalogUnit> [^,]+?)?,?)? (?<AdditionalInfo>[^,]*?), (?:(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// IdlePeriodic pattern: an optional Duration part made of any text, a two-digit hh:mm:ss
        /// DurationValue and an optional comma, ahead of a required AdditionalInfo field.
        /// </summary>
        private const string kIdlePeriodicReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?),(?<Duration> .+? (?<DurationValue>\d{2}:\d{2}:\d{2}?),?)? (?<AdditionalInfo>[^,]*?), (?:(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// IdleEnd pattern: an optional Duration part and then an optional IdleAnalog part, shaped
        /// as in the periodic and start patterns.
        /// </summary>
        private const string kIdleEndReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?),(?<Duration> .+? (?<DurationValue>\d{2}:\d{2}:\d{2}?),?)?(?<IdleAnalog> [^:]+: (?<AnalogValue>\d*\.\d{1,4}?)(?<AnalogUnit> [^,]+?)?,?)? (?<AdditionalInfo>[^,]*?), (?:(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// SpeedStart pattern: an optional Odometer part " label value unit," with a decimal value,
        /// and an optional SpeedAnalog part " label: value" whose value may start with &lt; or &gt;
        /// and needs a decimal point. Parse turns Speed into SpeedStart only when one of these two
        /// parts is present.
        /// </summary>
        private const string kSpeedStartReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?),(?<Odometer> [^,]*? (?<OdoValue>\d+\.\d{0,4}?) (?<OdoUnit>[^,]*),?)?(?<SpeedAnalog> [^:]+: (?<AnalogValue>[<>]?\d*\.\d+(?![^,]?)*?)(?<AnalogUnit>[^,]+?)?,?)? (?<AdditionalInfo>[^,]*?), (?:(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Same shape as kIdlePeriodicReport, used for SpeedPeriodic messages.
        /// </summary>
        private const string kSpeedPeriodicReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?),(?<Duration> .+? (?<DurationValue>\d{2}:\d{2}:\d{2}?),?)? (?<AdditionalInfo>[^,]*?), (?:(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// SpeedEnd pattern: optional Duration, Odometer and SpeedAnalog parts in that order, then
        /// AdditionalInfo and the base layout.
        /// </summary>
        private const string kSpeedEndReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?),(?<Duration> .+? (?<DurationValue>\d{2}:\d{2}:\d{2}?),?)?(?<Odometer> [^,]+? (?<OdoValue>\d+\.\d{0,4}?) (?<OdoUnit>[^,]*),?)?(?<SpeedAnalog> [^:]+: (?<AnalogValue>[<>]?\d*\.\d+(?![^,]?)*?)(?<AnalogUnit>[^,]+?)?,?)? (?<AdditionalInfo>[^,]*?), (?:(?:(?<Dist>\d{0,4}\.\d{0,2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?)?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Analog list reply: "Name: Header," and then one or more AnalogData items " d.d unit
        /// (n%)," each ending in a comma, then a space and the timestamp. The repeated group keeps
        /// every item in its Captures, which GetAnalogCalibrationMap reads.
        /// </summary>
        private const string kAnalogListReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?),(?<AnalogData>(?<Volt> \d+\.\d+\s?) (?<Unit>\w+?) (?<Percentage>\(\d+%\)?){1},{1}?)+ (?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Fuel theft pattern: header, AdditionalInfo, an "Analog: n unit (p%) (...)" field giving
        /// FuelNumeric, FuelUnit and FuelPercentage, a MovementStatus field, then landmark,
        /// coordinates and the usual tail with no distance part.
        /// </summary>
        private const string kFuelTheftReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (?<AdditionalInfo>[^,]*?), (?<AnalogFuelTheft>Analog: (?<FuelNumeric>\d+?) (?<FuelUnit>.+?) \((?<FuelPercentage>\d+?)%\) \(.*?\) ?), (?<MovementStatus>[^,]*?), (?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?),)?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d{1,3}) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Zone pattern: a header of up to three pieces, then UserLocation and VehicleStat fields,
        /// then the base layout with decimal speeds. Parse re-matches with it whenever
        /// reclassification gives Zone.
        /// </summary>
        private const string kZoneReport = @"^(?<Name>[^:]*?): (?<Header>[^,]*?(?:, [^,]*?){0,2}?), (?<UserLocation>[^,]*?), (?<VehicleStat>[^,]*?), ?(?:(?<Dist>\d{1,4}\.\d{2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?), )?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?<Lat>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Long>-?[1-8]?\d{1,2}\.\d{1,6}), (?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d+(\.\d{1,2})?) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Firmware reply pattern anchored at both ends. It reads Name, a two-word label with the
        /// dotted Firmware value, then LD:, LF:, optional CF:, GSM:, IMEI: (digits only) and IMSI:
        /// fields, each followed by ", ", and a Timestamp. GetVersionDetails reads its groups by
        /// name.
        /// </summary>
        private const string kVersion = @"^(?:(?<Name>.*):\s)(?:\w*\s\w*:\s(?<Firmware>\w*(?:\.\w*)+?),\s)(?:LD\:\s(?<LocationDirectory>.*?(?:,Version\=\d{2}\.\d{2})?),\s)(?:LF\:\s(?<LanguageFile>.*?),\s)(?:CF\:\s(?<ConfigurationFile>.*),\s)?(?:GSM\:\s(?<GSMModule>.*?),\s)(?:IMEI\:\s(?<IMEI>\d*),\s)(?:IMSI\:\s(?<IMSI>\d*\w*),\s)(?<Timestamp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)$";
        /// <summary>
        /// Status pattern with driver: GPS, GSM and battery readings followed by percent signs, an
        /// optional GPRS field, then DRIVER_NAME_LITERAL (replaced with DriverLiterals), ':' and
        /// text, the DriverID in parentheses, a Reports field, coordinates and timestamp. Inside
        /// "(:?" the ':?' matches an optional colon.
        /// </summary>
        private const string kStatusWithDriver = @"^(?<Name>[^:]*?): (?<Status>[^,]*?), (?:(?<GPS>.*: (?<GpsSignalQuality>(?:\d+|[^,]*?)?)?)?)%?, (?:(?<GSM>.*: (?<GsmSignalQuality>\d+?)?)?)%(?:\s?.*?, ?)(?:(?<GPRS>.*: (?<GPRSValue>[^,]*?)?), ?)?(?:(?<Battery>.*: (?<BatteryLevel>\d+?)?)?)%\s?.*?, (?<DriverName>(:?DRIVER_NAME_LITERAL):[^,]*?) \((?<DriverID>[^,]*?)\), (?:(?<Reports>.*?)?), (?<Latitude>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Longitude>-?[1-8]?\d{1,2}\.\d{1,6}),[^,]*?(?<TimeStamp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";
        /// <summary>
        /// Status pattern with temperature sensor: the same readings as the driver variant, then
        /// TEMPSENSOR_LITERAL, ": " and an optional number as TempsensorValue, any text, and the
        /// TempsensorID in parentheses. GetTempSensorMatchFromStatus fills in the literal and
        /// matches ignoring case.
        /// </summary>
        private const string kStatusWithTempsensor = @"^(?<Name>[^:]*?): (?<Status>[^,]*?), (?:(?<GPS>.*: (?<GpsSignalQuality>(?:\d+|[^,]*?)?)?)?)%?, (?:(?<GSM>.*: (?<GsmSignalQuality>\d+?)?)?)%(?:\s?.*?, ?)(?:(?<GPRS>.*: (?<GPRSValue>[^,]*?)?), ?)?(?:(?<Battery>.*: (?<BatteryLevel>\d+?)?)?)%\s?.*?, (?<Tempsensor>(:?(TEMPSENSOR_LITERAL)): (?<TempsensorValue>\d*\.?\d*?)?) .* \((?<TempsensorID>[^,]*?)\), (?:(?<Reports>.*?)?), (?<Latitude>-?[1-9]?\d\.\d{1,6}),[^,]*?(?<Longitude>-?[1-8]?\d{1,2}\.\d{1,6}),[^,]*?(?<TimeStamp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";
        /// <summary>
        /// Base layout without latitude and longitude. Parse tries it for Accel and Decel messages
        /// when the main pattern fails, and the resulting report goes through the no-coordinate
        /// handling.
        /// </summary>
        private const string kReportNoCoord = @"^(?<Name>[^:]*?): (?<Header>[^,]*?(?:, [^,]*?){0,2}?), ?(?:(?<Dist>\d{1,4}\.\d{2}) (?<DistUnit>[A-Za-z]*?) (?<Bearing>[A-Z]{1,2}) (?:[A-Za-z]*?)|[A-Za-z]*?) ?(?<Landmark>(?<LD1>[^,]*?), (?:(?<LD2>[^,]*?), )?(?:(?<LD3>[^,]*?), )?(?:(?<CCode>[A-Z]{2}), )?)(?:(?<Dir>[A-Z]{1,2})[^,]*?(?<Spd>\d+(\.\d{1,2})?) (?<SpdUnit>[^,]*?), |(?<OldPos>[^,]*?), )?(?:(?<Accel>-?\d{1,2}\.\d{3} G), )?[^,]*?(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Analog unit reply: after the header come "Uni" with an optional "t", a space, the Unit
        /// text and " will be used". The greedy Unit group runs up to the last such phrase.
        /// </summary>
        private const string kAnalogUnit = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (:?Unit?) (?<Unit>.+) (:?will be used, ?)(?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";
        /// <summary>
        /// MaxRange reply. The value is the digits, any one character and digits that sit just
        /// before ", timestamp". The label must appear exactly as MaxRange here, although
        /// GetAnalogMaxRange checks its prefix ignoring case.
        /// </summary>
        private const string kAnalogMaxRange = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (:?MaxRange,?) .* (?<MaxRange>\d+.\d+?), (?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";
        /// <summary>
        /// MinRange reply, laid out like kAnalogMaxRange.
        /// </summary>
        private const string kAnalogMinRange = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (:?MinRange,?) .* (?<MinRange>\d+.\d+?), (?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";
        /// <summary>
        /// MaxVoltage reply: the value needs a space before it and " text, " after it, ahead of the
        /// timestamp.
        /// </summary>
        private const string kAnalogMaxVoltage = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (:?MaxVoltage,?) .* (?<MaxVoltage>\d+.\d+?) .*, (?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";
        /// <summary>
        /// MinVoltage reply, laid out like kAnalogMaxVoltage.
        /// </summary>
        private const string kAnalogMinVoltage = @"^(?<Name>[^:]*?): (?<Header>[^,]*?), (:?MinVoltage,?) .* (?<MinVoltage>\d+.\d+?) .*, (?<TStmp>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)) \w{3} [1-3]?\d)";

        /// <summary>
        /// Static compiled instances shared by every ReportParser; most other patterns are passed
        /// to Regex.Match or new Regex at each call.
        /// </summary>
        private static Regex _rgxTripReport = new Regex(kTripReport, RegexOptions.Compiled);
        private static Regex _rgxZoneReport = new Regex(kZoneReport, RegexOptions.Compiled);
        private static Regex _rgxGenericAnalog = new Regex(kGenericReportWithAnalog, RegexOptions.Compiled);
        private static Regex _rgxMainReport = new Regex(kGenericReport, RegexOptions.Compiled);
        private static Regex _rgxFirmwareReport = new Regex(kVersion, RegexOptions.Compiled);
        private static Regex _rgxMainReportNoCoord = new Regex(kReportNoCoord, RegexOptions.Compiled);

        /// <summary>
        /// Language file in force for the current message. GetActualLF replaces it per message and
        /// falls back to _htOrigLanguageFile; GetReportType, the date helpers and the unit
        /// comparisons read its entries.
        /// </summary>
        LanguageFile _htLanguageFile = null;
        /// <summary>
        /// Last match produced by Parse. It stays on the instance so GetFieldValue can read its
        /// groups after Parse returns.
        /// </summary>
        Match match = null;
        /// <summary>
        /// Candidate language files searched by GetActualLF and the date helpers; must be set
        /// before Parse.
        /// </summary>
        List<LanguageFile> _htLanguageFilesToUse;
        /// <summary>
        /// Zone sub-type written only in the zone-template branch of GetReportType; it starts at -1
        /// and keeps its value across later messages.
        /// </summary>
        private int nAdditionalParam = -1;

        /// <summary>
        /// Lowercase English header phrases tested against the lowercased first comma part in
        /// GetReportType, whatever language file is in force.
        /// </summary>
        private const string _idleStartHeader = "vehicle idle start detected";
        private const string _idlePeriodicHeader = "vehicle idle time detected";
        private const string _idleEndHeader = "vehicle idle summary";

        private const string _speedStartHeader = "speed limit detected";
        private const string _speedPeriodicHeader = "speed alarm";
        private const string _speedEndHeader = "speed summary";

        /// <summary>
        /// Tested against the second comma part, not the first.
        /// </summary>
        private const string _fuelTheftHeader = "fueltheft detected";

        /// <summary>
        /// Fallback language file. It is set together with Language; otherwise GetActualLF sets it
        /// on first need to the first candidate that has the value "parked".
        /// </summary>
        LanguageFile _htOrigLanguageFile = null;
        /// <summary>
        /// Text inserted for DRIVER_NAME_LITERAL in kStatusWithDriver when reading drivers from
        /// info reports.
        /// </summary>
        string _driverLiterals = "";
        /// <summary>
        /// Device language file name. When it is set and does not contain "english", dates are read
        /// through the candidate file whose name contains it.
        /// </summary>
        string _deviceLFName = "";
        /// <summary>
        /// When set, GetActualLF first prefers language files whose name contains this text.
        /// </summary>
        string _deviceTypeString = "";

        /// <summary>
        /// Searched for in the module text, the part after the last colon of the first comma field,
        /// by IsAnalogSetupMessage.
        /// </summary>
        private const string _analogReportHeader = "analog";
        /// <summary>
        /// These prefixes of the lowercased second comma field decide which analog setup reply each
        /// getter accepts.
        /// </summary>
        private const string _analogUnitReportHeader = "unit";
        private const string _analogMinVoltageReportHeader = "minvoltage";
        private const string _analogMaxVoltageReportHeader = "maxvoltage";
        private const string _analogMinRangeReportHeader = "minrange";
        private const string _analogMaxRangeReportHeader = "maxrange";

        /// <summary>
        /// Literal text, used as regex syntax, for the temperature value and alarm fields. Both
        /// must be non-empty before Parse tries the temperature alarm pattern.
        /// </summary>
        string _tempsensorLiterals = "";
        string _tempsensorAlarmLiterals = "";

        /// <summary>
        /// Payload of NAME#value fields joined by '+': ID, TM as a time, DT as year-month-day, LT
        /// and LN coordinates, and three numbers AT, SP and CO. It is anchored at both ends, so any
        /// extra trailing text makes it fail.
        /// </summary>
        private const string kLTFRBPattern = @"^ID#(?<ID>.+)\+TM#(?<TM>[0-2]?\d:[0-5]?\d(:?([0-5]?\d)))\+DT#(?<DT>\d{4}-\d{1,2}-\d{1,2})\+LT#(?<LT>-?[1-9]?\d(?:\.\d{1,6})?)\+LN#(?<LN>-?[1-8]?\d{1,2}(?:\.\d{1,6})?)\+AT#(?<AT>\d+(\.\d*)?)\+SP#(?<SP>\d+(\.\d*)?)\+CO#(?<CO>\d+(\.\d*)?)$";
        private static Regex _rgxLTFRBReport = new Regex(kLTFRBPattern, RegexOptions.Compiled);

        bool bIsRightToLeft;
        bool _detectDriver;
        /// <summary>
        /// Optional logger; every use checks it for null.
        /// </summary>
        Logger _objMainLogging = null;
        #endregion

        #region Properties


        /// <summary>
        /// Zone sub-type left by the latest GetReportType call that reached the zone-template
        /// branch; -1 until then.
        /// </summary>
        public int AdditionalParam
        {
            get { return nAdditionalParam; }
        }

        public string DeviceLFName
        {
            get { return _deviceLFName; }
            set { _deviceLFName = value; }
        }

        /// <summary>
        /// Must be assigned before Parse. GetActualLF queries it with LINQ, and a null list makes
        /// Where throw ArgumentNullException.
        /// </summary>
        public List<LanguageFile> LanguageFilesToUse
        {
            get { return _htLanguageFilesToUse; }
            set { _htLanguageFilesToUse = value; }
        }

        /// <summary>
        /// Setting Language also sets the fallback file that GetActualLF uses when no candidate
        /// matches the message.
        /// </summary>
        public LanguageFile Language
        {
            get { return _htLanguageFile; }
            set { _htLanguageFile = value; _htOrigLanguageFile = value; }
        }

        public bool RightToLeft
        {
            get { return bIsRightToLeft; }
            set { bIsRightToLeft = value; }
        }

        /// <summary>
        /// When true, Parse reads driver details for trip and info reports; main reports read a
        /// driver from the Analog group whatever this is set to.
        /// </summary>
        public bool DetectDriver
        {
            get { return _detectDriver; }
            set { _detectDriver = value; }
        }

        public string DriverLiterals
        {
            get { return _driverLiterals; }
            set { _driverLiterals = value; }
        }

        public string TempSensorLiterals
        {
            get { return _tempsensorLiterals; }
            set { _tempsensorLiterals = value; }
        }

        public string TempSensorAlarmLiterals
        {
            get { return _tempsensorAlarmLiterals; }
            set { _tempsensorAlarmLiterals = value; }
        }

        public string DeviceTypeString
        {
            get { return _deviceTypeString; }
            set { _deviceTypeString = value; }
        }

        public Logger ObjMainLogging
        {
            get { return _objMainLogging; }
            set { _objMainLogging = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates any of the five shared patterns it checks that is null. The static field
        /// initializers normally create them before any constructor runs.
        /// </summary>
        public ReportParser()
        {
            if (_rgxTripReport == null)
            {
                _rgxTripReport = new Regex(kTripReport, RegexOptions.Compiled);
            }

            if (_rgxZoneReport == null)
            {
                _rgxZoneReport = new Regex(kZoneReport, RegexOptions.Compiled);
            }

            if (_rgxMainReport == null)
            {
                _rgxMainReport = new Regex(kGenericReport, RegexOptions.Compiled);
            }      

            if (_rgxFirmwareReport == null)
            {
                _rgxFirmwareReport = new Regex(kVersion, RegexOptions.Compiled);
            }

            if (_rgxGenericAnalog == null)
            {
                _rgxGenericAnalog = new Regex(kGenericReportWithAnalog, RegexOptions.Compiled);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds one LocationReport from a device text message. It classifies the message, matches
        /// the detailed pattern for that type, may reclassify from the matched header, and then
        /// fills a TripReport, InfoReport or MainReport. A null message throws at EndsWith.
        /// </summary>
        public LocationReport Parse(string sMessage, int nDeviceID)
        {
            // Cleared so that if this call fails early, GetFieldValue does not return groups from
            // the previous message.
            match = null;
            #region Culture Info needed for decimals
            // double.Parse and DateTime.TryParse below follow the thread culture, so it is forced
            // to en-US to read '.' decimals and English month names. The change stays on the
            // calling thread after Parse returns.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            #endregion

            // Trim runs only when the message ends with a space, and then it also removes leading
            // whitespace.
            if (sMessage.EndsWith(" "))
            {
                sMessage = sMessage.Trim();
            }

            // A failed TryParse below leaves this at DateTime.MinValue, not at Now.
            DateTime smsTimeStamp = DateTime.Now;

            DeviceDriver ddDriver;
            LocationReport lrRep = null;
            string[] splittedParts = null;

            EReportType eRepType = Pelvotra.M1.Core.EReportType.Info;
            bool bIsGenericReport = false;
            bool bIsGenericAnalogReport = false;
            bool bIsTripReport = false;

            string f_tempSensorMatch = "";

            //TempSensor literals
            if (!string.IsNullOrEmpty(_tempsensorLiterals) && !string.IsNullOrEmpty(_tempsensorAlarmLiterals))
            {
                // The placeholders are replaced only when both literals are set; otherwise
                // f_tempSensorMatch stays empty and the temperature branch below is skipped.
                f_tempSensorMatch = kGenericReportWithTempSensor.Replace("TEMPSENSOR_LITERAL", _tempsensorLiterals);
                f_tempSensorMatch = f_tempSensorMatch.Replace("TEMPSENSOR_ALARM_LITERAL", _tempsensorAlarmLiterals);
            }

            // Empty pieces are dropped, so "a,,b" gives two parts. An empty message gives no
            // parts, and splittedParts[0] then throws IndexOutOfRangeException.
            splittedParts = sMessage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The first comma part holds no commas, so GetActualLF goes through its space or
            // single-word branch here. It must run before GetReportType, which reads entries of
            // the chosen file.
            GetActualLF(splittedParts[0].ToLower());
            // First classification from the first two comma parts; it can change after the
            // detailed match.
            eRepType = GetReportType(splittedParts);

            #region GPS Alarm Report Detailed Matches
            if (eRepType == EReportType.Trip)//Trip Report
            {
                // A Trip message that does not fit the trip pattern is handled as an Info report
                // instead.
                if ((match = _rgxTripReport.Match(sMessage)).Success)
                {
                    bIsTripReport = true;
                }
                else
                { eRepType = EReportType.Info; bIsTripReport = false; }
            }
            else if (eRepType == EReportType.IdleStart)
            {
                // Success is not checked here; a failed match is retried with the generic analog
                // pattern when the report is built.
                match = Regex.Match(sMessage, kIdleStartReport);
            }
            else if (eRepType == EReportType.IdlePeriodic || eRepType == EReportType.IdleAlarm)
            {
                match = Regex.Match(sMessage, kIdlePeriodicReport);
                if (match.Success)
                {
                    // IdleAlarm becomes IdlePeriodic only when the periodic pattern fits, so the
                    // IdlePeriodic header assembly then handles it.
                    eRepType = EReportType.IdlePeriodic;
                }
            }
            else if (eRepType == EReportType.IdleEnd)
            {
                match = Regex.Match(sMessage, kIdleEndReport);
            }
            else if (eRepType == EReportType.SpeedStart || eRepType == EReportType.Speed)
            {
                match = Regex.Match(sMessage, kSpeedStartReport);
                if (match.Success && (!string.IsNullOrEmpty(match.Groups["Odometer"].Value) || !string.IsNullOrEmpty(match.Groups["SpeedAnalog"].Value)))
                {
                    // Speed becomes SpeedStart only when the Odometer or SpeedAnalog part matched.
                    // Otherwise it stays Speed and is re-matched with kSpeedLimitReport later.
                    eRepType = EReportType.SpeedStart;
                }
            }
            else if (eRepType == EReportType.SpeedPeriodic)
            {
                match = Regex.Match(sMessage, kSpeedPeriodicReport);
            }
            else if (eRepType == EReportType.SpeedEnd)
            {
                match = Regex.Match(sMessage, kSpeedEndReport);
            }
            else if (eRepType == EReportType.FuelTheft)
            {
                match = Regex.Match(sMessage, kFuelTheftReport);
            }
            else if (eRepType == EReportType.Accel || eRepType == EReportType.Decel)
            {
                // Accel and Decel try the full pattern first and then the one without coordinates,
                // so a braking or acceleration event with no position still becomes a main report.
                if ((match = _rgxMainReport.Match(sMessage)).Success)
                {
                    bIsGenericReport = true;
                }
                else if ((match = _rgxMainReportNoCoord.Match(sMessage)).Success)
                {
                    bIsGenericReport = true;
                }
            }
            else if ((match = _rgxMainReport.Match(sMessage)).Success)
            {
                // Messages of the remaining types that fit the base pattern are marked generic and
                // reclassified from their header below.
                if (eRepType != EReportType.Trip || bIsTripReport != false)
                {
                    bIsGenericReport = true;
                }
            }
            else if(!string.IsNullOrEmpty(_tempsensorLiterals) &&
                    Regex.IsMatch(sMessage, _tempsensorLiterals, RegexOptions.IgnoreCase) &&
                    Regex.IsMatch(sMessage, _tempsensorAlarmLiterals, RegexOptions.IgnoreCase) &&
                    !string.IsNullOrEmpty(f_tempSensorMatch) &&
                    (match = Regex.Match(sMessage, f_tempSensorMatch, RegexOptions.IgnoreCase)).Success)
            {
                // Tried only when the main pattern failed and both literals occur in the message,
                // ignoring case; a full match sets TempSensorAlarm directly.
                eRepType = EReportType.TempSensorAlarm;
            }
            else
            {
                // Last attempt: the generic pattern with optional Analog and IgnOn fields.
                if ((match = _rgxGenericAnalog.Match(sMessage)).Success)
                {
                    bIsGenericAnalogReport = true;
                }
            }
            #endregion

            if (bIsGenericReport)
            {
                // The matched header can span several comma pieces, so the language file is chosen
                // again from it, this time through the comma branch of GetActualLF.
                GetActualLF(match.Groups["Header"].Value.ToString());
                try
                {
                    if (splittedParts.Length > 1)
                    {
                        // Reclassified with the possibly new language file. Only Zone triggers a
                        // re-match with kZoneReport, and if that match fails it is retried with
                        // the generic analog pattern when the report is built.
                        eRepType = GetReportType(splittedParts);
                        if (eRepType == EReportType.Zone)
                        {
                            match = Regex.Match(sMessage, kZoneReport);
                        }
                    }
                }
                catch
                {
                    // Any exception while reclassifying, such as an absent entry in the language
                    // file, downgrades the message to Info.
                    eRepType = EReportType.Info;
                }
            }
            else if (bIsTripReport)
            {
                // The language file is chosen from the trip header; the type stays Trip.
                GetActualLF(match.Groups["Header"].Value.ToString());
                eRepType = EReportType.Trip;
            }
            else if (bIsGenericAnalogReport)
            {
                // Same header-based reclassification as for generic reports.
                GetActualLF(match.Groups["Header"].Value.ToString());
                try
                {
                    if (splittedParts.Length > 1)
                    {
                        eRepType = GetReportType(splittedParts);
                        if (eRepType == EReportType.Zone)
                        {
                            match = Regex.Match(sMessage, kZoneReport);
                        }
                    }
                }
                catch (Exception)
                {
                    eRepType = EReportType.Info;
                }
            }
            else if (match == null) //unmatched messages
            {
                if (sMessage.Contains("Input") && !sMessage.Contains("Status: "))
                {
                    string[] splittedInput = sMessage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splittedInput.Length >= 1)
                    {
                        GetActualLF(splittedInput[0].ToLower());
                        eRepType = GetReportType(splittedParts);
                    }
                    else
                    {
                        eRepType = EReportType.Info;
                    }
                }
                else
                {
                    eRepType = EReportType.Info;
                }
            }   

            #region Main SMS gets parsed here
            // Trip reports: timestamp, header and one TripReport built from the trip pattern
            // groups.
            if (eRepType == EReportType.Trip)  // Trip
            {
                if (match == null)
                {
                    return null;
                }

                lrRep = new LocationReport();
                
                // English handling applies when no language file is set or its name ends with
                // "English", matched case-sensitively on this path. Then TStmp is parsed under
                // en-US; otherwise GetActualDate looks the month word up in the language file.
                var isEngLF = ((_htLanguageFile == null) || (_htLanguageFile != null && _htLanguageFile.Name.Trim().EndsWith("English")));
                if (isEngLF && DateTime.TryParse(match.Groups["TStmp"].Value, out smsTimeStamp))
                {
                    lrRep.DateTime_Actual = smsTimeStamp;
                }
                else
                {
                    lrRep.DateTime_Actual = GetActualDate(match.Groups["TStmp"].Value);
                }

                // A timestamp in the future that falls in December, received during January, is
                // moved back one year.
                lrRep.DateTime_Actual = yearChangeDateTimeFix(lrRep.DateTime_Actual);
                lrRep.DateTime_Received = DateTime.Now;
                lrRep.Device_ID = nDeviceID;
                lrRep.HeaderString = match.Groups["Header"].Value;

                TripReport rtTrip = new TripReport();
                // Fills landmarks, distances, speeds, times and coordinates from the trip groups,
                // using double.Parse under the en-US culture set above.
                GetTripReportDetails(rtTrip, smsTimeStamp, match);

                if (_detectDriver)
                {
                    // Reads a "label: name(id)" driver from the DriverInfo group, which only the
                    // trip pattern defines.
                    GetDriverIDFromPayload(match, eRepType, sMessage, ref lrRep);
                }

                lrRep.TripReports.Add(rtTrip);

            }
            else if (eRepType == EReportType.Info)
            {
                // Info reports keep the raw message text; a position, if one is found, is kept
                // only as text in OtherInfo.
                lrRep = new LocationReport();
                lrRep.IsOldPositionFlag = false;
                lrRep.DateTime_Received = DateTime.Now;
                lrRep.Device_ID = nDeviceID;
                // The last comma piece of the message is taken as its timestamp.
                splittedParts = sMessage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (splittedParts != null)
                {
                    try
                    {
                        var isEngLF = ((_htLanguageFile == null) || (_htLanguageFile != null && _htLanguageFile.Name.Trim().EndsWith("English")));
                        var isEngFileName = string.IsNullOrEmpty(_deviceLFName) || _deviceLFName.Trim().ToLower().Contains("english");

                        // TryParse is used only when both the language file and the device
                        // language file name look English. Otherwise the month word is looked up
                        // through the file named by DeviceLFName if one exists, else through the
                        // current language file.
                        if (isEngLF && (isEngFileName != false) && DateTime.TryParse(splittedParts[splittedParts.Length - 1], out smsTimeStamp))
                        {
                            lrRep.DateTime_Actual = smsTimeStamp;
                        }
                        else
                        {
                            LanguageFile lfLF = GetActualLanguageFileFromLFName();
                            if (lfLF != null)
                            {
                                lrRep.DateTime_Actual = GetActualDateFromLFName(splittedParts[splittedParts.Length - 1], lfLF);
                            }
                            else
                            {
                                lrRep.DateTime_Actual = GetActualDate(splittedParts[splittedParts.Length - 1]);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception here, such as a non-numeric day token throwing
                        // FormatException in the date helpers, falls back to the current time and
                        // is logged.
                        lrRep.DateTime_Actual = DateTime.Now;

                        if (_objMainLogging != null && sMessage != null)
                        {
                            _objMainLogging.Error("Unable to parse date time for report: " + sMessage);
                        }
                    }
                }
                else
                {
                    lrRep.DateTime_Actual = DateTime.Now;

                    if (_objMainLogging != null && sMessage != null)
                    {
                        _objMainLogging.Error("Splitted date time string failed: " + sMessage);
                    }
                }

                lrRep.DateTime_Actual = yearChangeDateTimeFix(lrRep.DateTime_Actual);

                InfoReport irInfo = new InfoReport();

                string sMessageWithoutModule = sMessage;

                if (sMessage.IndexOf(":") >= 0)
                {
                    sMessageWithoutModule = sMessage.Substring(sMessage.IndexOf(':') + 1);
                }

                if (sMessageWithoutModule.Length > 0)
                {
                    irInfo.Info_Details = sMessage;
                }
                else
                {
                    irInfo.Info_Details = sMessageWithoutModule;
                }

                // Collects comma fields that look like decimal coordinates; only exactly two or
                // four such values are kept.
                string sRawCoordinates = TryGetCoordinatesAsOtherInfo(sMessage);
                if (sRawCoordinates.Length > 0)
                {
                    lrRep.OtherInfo = sRawCoordinates;
                }

                lrRep.InfoReports.Add(irInfo);

                if (_detectDriver)
                {
                    // Matches the whole message against kStatusWithDriver with DriverLiterals
                    // filled in.
                    ddDriver = GetDriverDetailsOfInfoReport(sMessage);
                    if (ddDriver != null)
                    {
                        lrRep.DeviceDriver = ddDriver;
                    }
                }

                // Info reports carry no header, so the final comma replacement works on an empty
                // string.
                lrRep.HeaderString = string.Empty;
            }
            else
            {
                // Main reports. A failed match is retried once with the generic analog pattern.
                // Except for temperature alarms, a successful non-zone match whose header's second
                // comma piece holds a colon is also re-matched with it, so that "label: value"
                // item moves into the Analog group.
                if (!match.Success || eRepType != EReportType.Zone)
                {
                    if (!match.Success)
                    {
                        match = Regex.Match(sMessage, kGenericReportWithAnalog);
                    }
                    else if (eRepType != EReportType.TempSensorAlarm && match.Groups["Header"] != null)
                    {
                        // Example: the header "x, A1: 3.2" splits into "x" and " A1: 3.2", and the
                        // colon triggers the re-match. Groups["Header"] is never null, because
                        // .NET returns an empty, unsuccessful group for unknown or unmatched
                        // names.
                        var splittedHeader = match.Groups["Header"].Value.Split(new char[] { ',' });
                        if (splittedHeader.Length >= 2 && splittedHeader[1].Contains(':'))
                        {
                            match = Regex.Match(sMessage, kGenericReportWithAnalog);
                        }
                    }
                }

                lrRep = new LocationReport();

                // On this path the language file name is lowercased before the "english" test,
                // unlike the trip and info paths.
                var isEngLF = _htLanguageFile == null || (_htLanguageFile != null && _htLanguageFile.Name.Trim().ToLower().EndsWith("english"));
                var isEngFileName = string.IsNullOrEmpty(_deviceLFName) || _deviceLFName.Trim().ToLower().Contains("english");

                if (isEngLF && (isEngFileName != false) && DateTime.TryParse(match.Groups["TStmp"].Value, out smsTimeStamp))
                {
                    lrRep.DateTime_Actual = smsTimeStamp;
                }
                else
                {
                    // The device-named language file is applied to the last comma piece of the
                    // message. Without one, TStmp goes through GetActualDate with the current
                    // language file, and an empty TStmp gives the current time.
                    LanguageFile lfLF = GetActualLanguageFileFromLFName();
                    if (lfLF != null)
                    {
                        lrRep.DateTime_Actual = GetActualDateFromLFName(splittedParts[splittedParts.Length - 1], lfLF);
                    }
                    else
                    {
                        lrRep.DateTime_Actual = GetActualDate(match.Groups["TStmp"].Value);
                    }
                }

                lrRep.DateTime_Actual = yearChangeDateTimeFix(lrRep.DateTime_Actual);

                lrRep.DateTime_Received = DateTime.Now;
                lrRep.Device_ID = nDeviceID;
                // Default header; the type-specific branches below replace it.
                lrRep.HeaderString = match.Groups["Header"].Value;

                string[] splittedInfo = null;
                // Separators trimmed from each header part before the parts are joined with
                // spaces.
                char[] charSeparators = new char[] { ',', ' ' };

                if (eRepType == EReportType.TripStart)
                {
                    // The re-match replaces match for every later step. If it fails, the later
                    // steps see empty groups, and the report falls back to an unknown position
                    // with the first comma part as header.
                    match = Regex.Match(sMessage, kTripStartReport);
                    if (match.Success)
                    {
                        lrRep.HeaderString = match.Groups["Header"].Value + ", " + match.Groups["AdditionalInfo"].Value;
                    }
                }
                else if (eRepType == EReportType.IdleStart)
                {
                    // Header, analog part and extra info are joined with spaces. Because absent
                    // groups give empty values, gaps leave doubled spaces: Header "x", no
                    // IdleAnalog and AdditionalInfo "y" give "x  y".
                    string sHeader = string.Empty;
                    if (match.Groups["Header"] != null)
                    {
                        sHeader = sHeader + match.Groups["Header"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["IdleAnalog"] != null)
                    {
                        sHeader = sHeader + match.Groups["IdleAnalog"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["AdditionalInfo"] != null)
                    {
                        sHeader = sHeader + match.Groups["AdditionalInfo"].Value.Trim(charSeparators);
                    }

                    lrRep.HeaderString = sHeader.Trim(charSeparators);

                    if (match.Groups["IdleAnalog"] != null)
                    {
                        // The analog text later becomes the single Info_Details value; it is an
                        // empty string when the part is absent.
                        splittedInfo = new string[] { match.Groups["IdleAnalog"].Value.Trim(charSeparators) };
                    }
                }
                else if (eRepType == EReportType.IdlePeriodic)
                {
                    // Same assembly with the Duration part in place of the analog part.
                    string sHeader = string.Empty;
                    if (match.Groups["Header"] != null)
                    {
                        sHeader = sHeader + match.Groups["Header"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["Duration"] != null)
                    {
                        sHeader = sHeader + match.Groups["Duration"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["AdditionalInfo"] != null)
                    {
                        sHeader = sHeader + match.Groups["AdditionalInfo"].Value.Trim(charSeparators);
                    }

                    lrRep.HeaderString = sHeader.Trim(charSeparators);

                    if (match.Groups["Duration"] != null)
                    {
                        splittedInfo = new string[] { match.Groups["Duration"].Value.Trim(charSeparators) };
                    }
                }
                else if (eRepType == EReportType.IdleEnd)
                {
                    // IdleEnd joins header, duration, analog part and extra info; Info_Details
                    // later receives "duration|analog".
                    string sHeader = string.Empty;
                    if (match.Groups["Header"] != null)
                    {
                        sHeader = sHeader + match.Groups["Header"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["Duration"] != null)
                    {
                        sHeader = sHeader + match.Groups["Duration"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["IdleAnalog"] != null)
                    {
                        sHeader = sHeader + match.Groups["IdleAnalog"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["AdditionalInfo"] != null)
                    {
                        sHeader = sHeader + match.Groups["AdditionalInfo"].Value.Trim(charSeparators);
                    }

                    lrRep.HeaderString = sHeader.Trim(charSeparators);

                    if (match.Groups["Duration"] != null && match.Groups["IdleAnalog"] != null)
                    {
                        splittedInfo = new string[] { match.Groups["Duration"].Value.Trim(charSeparators), match.Groups["IdleAnalog"].Value.Trim(charSeparators) };
                    }
                }
                else if (eRepType == EReportType.SpeedStart)
                {
                    // SpeedStart joins header, odometer part, analog part and extra info;
                    // Info_Details later receives "odometer|analog".
                    string sHeader = string.Empty;
                    if (match.Groups["Header"] != null)
                    {
                        sHeader = sHeader + match.Groups["Header"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["Odometer"] != null)
                    {
                        sHeader = sHeader + match.Groups["Odometer"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["SpeedAnalog"] != null)
                    {
                        sHeader = sHeader + match.Groups["SpeedAnalog"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["AdditionalInfo"] != null)
                    {
                        sHeader = sHeader + match.Groups["AdditionalInfo"].Value.Trim(charSeparators);
                    }

                    lrRep.HeaderString = sHeader.Trim(charSeparators);

                    if (match.Groups["Odometer"] != null && match.Groups["SpeedAnalog"] != null)
                    {
                        splittedInfo = new string[] { match.Groups["Odometer"].Value.Trim(charSeparators), match.Groups["SpeedAnalog"].Value.Trim(charSeparators) };
                    }
                }
                else if (eRepType == EReportType.SpeedPeriodic)
                {
                    // SpeedPeriodic joins header, duration and extra info, and the duration text
                    // later becomes Info_Details.
                    string sHeader = string.Empty;
                    if (match.Groups["Header"] != null)
                    {
                        sHeader = sHeader + match.Groups["Header"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["Duration"] != null)
                    {
                        sHeader = sHeader + match.Groups["Duration"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["AdditionalInfo"] != null)
                    {
                        sHeader = sHeader + match.Groups["AdditionalInfo"].Value.Trim(charSeparators);
                    }

                    lrRep.HeaderString = sHeader.Trim(charSeparators);

                    if (match.Groups["Duration"] != null)
                    {
                        splittedInfo = new string[] { match.Groups["Duration"].Value.Trim(charSeparators) };
                    }
                }
                else if (eRepType == EReportType.SpeedEnd)
                {
                    // SpeedEnd later writes "duration|odometer|analog" to Info_Details. With all
                    // three empty that is "||", which is not empty and is still stored.
                    string sHeader = string.Empty;
                    if (match.Groups["Header"] != null)
                    {
                        sHeader = sHeader + match.Groups["Header"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["Duration"] != null)
                    {
                        sHeader = sHeader + match.Groups["Duration"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["Odometer"] != null)
                    {
                        sHeader = sHeader + match.Groups["Odometer"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["SpeedAnalog"] != null)
                    {
                        sHeader = sHeader + match.Groups["SpeedAnalog"].Value.Trim(charSeparators) + " ";
                    }
                    if (match.Groups["AdditionalInfo"] != null)
                    {
                        sHeader = sHeader + match.Groups["AdditionalInfo"].Value.Trim(charSeparators);
                    }

                    lrRep.HeaderString = sHeader.Trim(charSeparators);

                    if (match.Groups["Duration"] != null && match.Groups["Odometer"] != null && match.Groups["SpeedAnalog"] != null)
                    {
                        splittedInfo = new string[] { match.Groups["Duration"].Value.Trim(charSeparators), match.Groups["Odometer"].Value.Trim(charSeparators), match.Groups["SpeedAnalog"].Value.Trim(charSeparators) };
                    }
                }
                else if (eRepType == EReportType.FuelTheft)
                {
                    // Fuel theft keeps the whole Analog field both in the header and in
                    // Info_Details. This header is not trimmed and ends with a space.
                    string sHeader = string.Empty;

                    if (match.Groups["Header"] != null)
                    {
                        sHeader = sHeader + match.Groups["Header"].Value.Trim(charSeparators) + " ";
                    }

                    if (match.Groups["AdditionalInfo"] != null)
                    {
                        sHeader = sHeader + match.Groups["AdditionalInfo"].Value.Trim(charSeparators) + " ";
                    }

                    if (match.Groups["AnalogFuelTheft"] != null)
                    {
                        sHeader = sHeader + match.Groups["AnalogFuelTheft"].Value.Trim(charSeparators) + " ";

                        splittedInfo = new string[]
                        {
                            match.Groups["AnalogFuelTheft"].Value.Trim(charSeparators)
                        };
                    }
                    lrRep.HeaderString = sHeader;
                }
                else if (eRepType == EReportType.MotionAlarm)
                {
                    // Re-matched with the pattern that allows an AdditionalInfo field, which is
                    // appended to the header after a comma; that comma later becomes a space. A
                    // failed re-match leaves the rest of Parse with empty groups.
                    match = Regex.Match(sMessage, kMotionAlarmReport);
                    if (match.Success)
                    {
                        lrRep.HeaderString = match.Groups["Header"].Value + ", " + match.Groups["AdditionalInfo"].Value;
                    }
                }
                else if (eRepType == EReportType.Speed)
                {
                    // Speed messages without odometer or analog parts; the header rule is the same
                    // as for motion alarms.
                    match = Regex.Match(sMessage, kSpeedLimitReport);
                    if (match.Success)
                    {
                        lrRep.HeaderString = match.Groups["Header"].Value + ", " + match.Groups["AdditionalInfo"].Value;
                    }
                }
                else if (eRepType == EReportType.Power)
                {
                    // Tried with one header field first and then with two. The header changes only
                    // on a successful match, and later steps use the last match attempted.
                    match = Regex.Match(sMessage, kLowPowerReport);
                    if (match.Success && match.Groups["Lat"] != null)
                    {
                        lrRep.HeaderString = match.Groups["Header"].Value + ", " + match.Groups["AdditionalInfo"].Value;
                    }
                    else
                    {
                        match = Regex.Match(sMessage, kLowPowerReport2);
                        if (match.Success && match.Groups["Lat"] != null)
                        {
                            lrRep.HeaderString = match.Groups["Header"].Value + ", " + match.Groups["AdditionalInfo"].Value;
                        }
                    }
                }

                // Only the generic analog pattern defines an Analog group; for the other patterns
                // its value is empty and just a space is appended. The Analog text is also tried
                // as a "label: name(id)" driver.
                if (match.Groups["Analog"] != null)
                {
                    lrRep.HeaderString = lrRep.HeaderString + " " + match.Groups["Analog"].Value;

                    ddDriver = GetDriverDetails(match.Groups["Analog"].Value);
                    if (ddDriver != null)
                    {
                        lrRep.DeviceDriver = ddDriver;
                    }
                    else if (ddDriver == null && eRepType == EReportType.IgnitionOff)
                    {
                        // For ignition-off messages with no driver in the Analog group, a header
                        // of exactly two comma pieces has its second piece tried as the driver.
                        string[] splittedHeader = lrRep.HeaderString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (splittedHeader.Length == 2) //means there was an additional payload
                        {
                            ddDriver = GetDriverDetails(splittedHeader[1].Trim()); //second part after ,
                            if (ddDriver != null)
                            {
                                lrRep.DeviceDriver = ddDriver;
                            }
                        }
                    }
                }

                if (match.Groups["DriverInfo"] != null)
                {
                    ddDriver = GetDriverDetails(match.Groups["DriverInfo"].Value);
                    if (ddDriver != null)
                    {
                        lrRep.DeviceDriver = ddDriver;
                    }
                }

                if (match.Groups["OldPos"].Success)
                {
                    // Compares the OldPos field with entry 46 of the current language file,
                    // ignoring case; equal text marks the position as old.
                    if (match.Groups["OldPos"].Value.ToLower() == _htLanguageFile.Entries[46].ToString().ToLower())
                    {
                        lrRep.IsOldPositionFlag = true;
                    }
                    else
                    {
                        lrRep.IsOldPositionFlag = false;
                    }
                }
                else
                {
                    lrRep.IsOldPositionFlag = false;
                }

                MainReport mrRep = new MainReport();
                // Copies landmark, distance, coordinates, speed, direction and force into the
                // MainReport. Coordinates stay null unless both were matched.
                GetGenericReportDetails(mrRep, smsTimeStamp, match);

                // Without coordinates, Accel and Decel keep what was matched, fill only the blanks
                // and flag the position as old. Every other type gets the first comma part as
                // header, the landmark "Unknown" and "0","0".
                if (mrRep.Longitude == null || mrRep.Latitude == null)
                {
                    if (eRepType == EReportType.Accel || eRepType == EReportType.Decel)
                    {
                        lrRep.IsOldPositionFlag = true;
                        if (string.IsNullOrWhiteSpace(lrRep.HeaderString))
                        {
                            splittedParts = sMessage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            lrRep.HeaderString = splittedParts[0].ToString();
                        }

                        if (string.IsNullOrWhiteSpace(mrRep.Landmark))
                        {
                            mrRep.Landmark = "Unknown";
                        }
                        if (string.IsNullOrWhiteSpace(mrRep.Latitude))
                        {
                            mrRep.Latitude = "0";
                        }
                        if (string.IsNullOrWhiteSpace(mrRep.Longitude))
                        {
                            mrRep.Longitude = "0";
                        }
                    }
                    else
                    {
                        splittedParts = sMessage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        lrRep.HeaderString = splittedParts[0].ToString();
                        mrRep.Landmark = "Unknown";
                        mrRep.Latitude = "0";
                        mrRep.Longitude = "0";
                    }
                }

                if (eRepType == EReportType.Accel || eRepType == EReportType.Decel)
                {
                    if (mrRep.Speed != null)
                    {
                        // For Accel and Decel the speed value is reported as force by undoing the
                        // scaling. A speed of 350 with a unit other than entry 24 became 350000
                        // and now gives Force "350", replacing any Force taken from the G field.
                        mrRep.Force = (mrRep.Speed / 1000).ToString();
                        mrRep.Speed = null;
                    }
                }

                if (splittedInfo != null)
                {
                    // Joined with '|' so several values fit into one Info_Details. This overrides
                    // the temperature text GetGenericReportDetails may have set.
                    string sAdditionalAnalogInfo = string.Join("|", splittedInfo);

                    if (!string.IsNullOrEmpty(sAdditionalAnalogInfo))
                    {
                        mrRep.Info_Details = sAdditionalAnalogInfo;
                    }
                }

                lrRep.MainReports.Add(mrRep);
            }
            #endregion

            // A timestamp on January 1 is replaced by the receive time and logged, unless the
            // current month is January or today is the first of a month.
            if (lrRep.DateTime_Actual.Value.Month == 1 && lrRep.DateTime_Actual.Value.Day == 1)
            {
                if (DateTime.Now.Month != 1 && DateTime.Now.Day != 1)
                {
                    lrRep.DateTime_Actual = lrRep.DateTime_Received;
                    if (_objMainLogging != null && sMessage != null)
                    {
                        _objMainLogging.Error("Date time for message is incorrect: " + sMessage);
                    }
                }
            }

            // Commas in the header become spaces; Type stores the numeric value of the final
            // EReportType.
            lrRep.HeaderString = lrRep.HeaderString.Replace(",", " ");
            lrRep.Type = (int)eRepType;
            return lrRep;
        }

        /// <summary>
        /// Sets lrRep.DeviceDriver from a "label: name(id)" DriverInfo group when one parses, and
        /// leaves it unchanged otherwise.
        /// </summary>
        public void GetDriverIDFromPayload(Match match, EReportType eRepType, string sMessage, ref LocationReport lrRep)
        {
            DeviceDriver ddDriver;
            if (match.Groups["DriverInfo"] != null)
            {
                ddDriver = GetDriverDetails(match.Groups["DriverInfo"].Value);
                if (ddDriver != null)
                {
                    lrRep.DeviceDriver = ddDriver;
                }
            }
        }

        /// <summary>
        /// Classifies from the first two comma parts, lowercased. With a single part the inner call
        /// still runs, and may set AdditionalParam, but Info is returned. Any exception, including
        /// an absent language entry or a null language file, also gives Info.
        /// </summary>
        public EReportType GetReportType(string[] splittedParts)
        {
            EReportType eType = EReportType.Info;
            try
            {
                if (splittedParts.Length > 1)
                {                    
                    return GetReportType(splittedParts[0].ToLower(), splittedParts[1].ToLower());
                }
                else
                {
                    GetReportType(splittedParts[0].ToLower(), string.Empty);
                }
            }
            catch (Exception)
            {
                eType = EReportType.Info;
            }
            return eType;
        }

        /// <summary>
        /// The order of the checks decides the type: the first hit wins. Literal English phrases
        /// for acceleration and braking come first. Most other tests compare entry text as stored
        /// against the lowercased parts, so entries with upper-case letters cannot match those
        /// tests. Branches whose inner tests all fail fall through to Info.
        /// </summary>
        public EReportType GetReportType(string sFirstPart, string sSecondPartComma)
        {
            // A first part containing "status: " is never Parked, Moving or Stopped, so status
            // replies that mention those words are not taken as movement events.
            bool isSpoofedStatusReport = sFirstPart.Trim().Contains("status: ");

            if (sFirstPart.Trim().Contains("hard acceleration") || sFirstPart.Trim().Contains("harsh acceleration"))
            {
                return EReportType.Accel;
            }
            else if (sFirstPart.Trim().Contains("hard braking") || sFirstPart.Trim().Contains("harsh braking"))
            {
                return EReportType.Decel;
            }
            else if (sFirstPart.Trim().Contains("temperature limit detected"))
            {

                // Temperature alarms take Parked, Moving or Stopped from the second comma part; if
                // none of those entries is found there, the result is Info.
                if (sSecondPartComma.Trim().Contains(_htLanguageFile.Entries[44].ToString()) && !isSpoofedStatusReport)
                {
                    return EReportType.Parked;
                }
                else if ((sSecondPartComma.Contains(_htLanguageFile.Entries[43].ToString()) ||
                          (_htLanguageFile.Entries.ContainsKey(232) && _htLanguageFile.Entries[232] != null && sSecondPartComma.Contains(_htLanguageFile.Entries[232].ToString()))) && !isSpoofedStatusReport)
                {
                    return EReportType.Moving;
                }
                else if ((sSecondPartComma.Contains(_htLanguageFile.Entries[45].ToString()) ||
                           (_htLanguageFile.Entries.ContainsKey(234) && _htLanguageFile.Entries[234] != null && sSecondPartComma.Contains(_htLanguageFile.Entries[234].ToString()))) && !isSpoofedStatusReport)
                {
                    return EReportType.Stopped;
                }
            }
            else
            {
                // Entries 44, 43 and 45 give Parked, Moving and Stopped. Entries 232 and 234, when
                // present and non-null, are further matches for Moving and Stopped.
                if (sFirstPart.Trim().Contains(_htLanguageFile.Entries[44].ToString()) && !isSpoofedStatusReport)
                {
                    return EReportType.Parked;
                }
                else if ((sFirstPart.Contains(_htLanguageFile.Entries[43].ToString()) ||
                          (_htLanguageFile.Entries.ContainsKey(232) && _htLanguageFile.Entries[232] != null && sFirstPart.Contains(_htLanguageFile.Entries[232].ToString()))) && !isSpoofedStatusReport)
                {
                    return EReportType.Moving;
                }                
                else if ((sFirstPart.Contains(_htLanguageFile.Entries[45].ToString()) ||
                          (_htLanguageFile.Entries.ContainsKey(234) && _htLanguageFile.Entries[234] != null && sFirstPart.Contains(_htLanguageFile.Entries[234].ToString()))) && !isSpoofedStatusReport)
                {
                    return EReportType.Stopped;
                }
                else if (sFirstPart.Contains(_htLanguageFile.Entries[34].ToString()))
                {
                    return EReportType.Speed;
                }
                else if (sFirstPart.Contains(_htLanguageFile.Entries[154].ToString()))
                {
                    return EReportType.TripStart;
                }
                else if (sFirstPart.Contains(_htLanguageFile.Entries[130].ToString()))
                {
                    // Entry 130 alone is not enough: entry 29 or 30 must also occur with a space
                    // on each side, otherwise the message ends up as Info.
                    if (sFirstPart.Contains(" " + _htLanguageFile.Entries[29].ToString() + " "))
                    {
                        return EReportType.IgnitionOn;
                    }
                    else if (sFirstPart.Contains(" " + _htLanguageFile.Entries[30].ToString() + " "))
                    {
                        return EReportType.IgnitionOff;
                    }
                }
                else if (sFirstPart.Contains(_htLanguageFile.Entries[83].ToString()))
                {
                    return EReportType.MotionAlarm;
                }
                else if (sFirstPart.Contains(_htLanguageFile.Entries[41].ToString()) && sSecondPartComma.Contains(_htLanguageFile.Entries[42].ToString()))
                {
                    // SOS needs entry 41 in the first part and entry 42 in the second.
                    return EReportType.SOS;
                }
                else if (sFirstPart.Contains(_htLanguageFile.Entries[112].ToString()))
                {
                    return EReportType.Trip;
                }
                else if (sFirstPart.Contains(_htLanguageFile.Entries[92].ToString()))
                {
                    return EReportType.Zone;
                }
                else if (_htLanguageFile.Entries.ContainsKey(10380) && _htLanguageFile.Entries[10380].ToString().Contains(sFirstPart.ToLower().Substring(sFirstPart.ToLower().IndexOf(":") + 1)))
                {
                    // The containment runs the other way here: the text after the first colon of
                    // the first part must occur inside entry 10380. For "abc: xyz" that is " xyz"
                    // with its leading space; without a colon IndexOf gives -1 and the whole part
                    // is used.
                    return EReportType.TiltAlarm;
                }
                else if (_htLanguageFile.Entries.ContainsKey(78) && _htLanguageFile.Entries[78].ToString().ToLower().Contains(sFirstPart.ToLower().Substring(sFirstPart.ToLower().IndexOf(":") + 2)))
                {
                    // The text after ": " (IndexOf plus 2) must occur inside entry 78. Without a
                    // colon the first character is dropped, and a colon as the last character
                    // makes Substring throw, which the caller turns into Info. The second part
                    // then chooses DisableOn (entry 78) or DisableOff (entry 81); otherwise the
                    // result is Info.
                    if (sSecondPartComma.ToLower().Contains(_htLanguageFile.Entries[78].ToLower()))
                    {
                        return EReportType.DisableOn;
                    }
                    else if (sSecondPartComma.ToLower().Contains(_htLanguageFile.Entries[81].ToLower()))
                    {
                        return EReportType.DisableOff;
                    }
                }
                else if (_htLanguageFile.Entries.ContainsKey(10177) && _htLanguageFile.Entries.ContainsKey(10178) && (sFirstPart.Contains(_htLanguageFile.Entries[10177].ToLower().Replace("{unit_name}: ", string.Empty).Replace(", {landmark}", string.Empty)) || sFirstPart.Contains(_htLanguageFile.Entries[10178].ToLower().Replace("{unit_name}: ", string.Empty).Replace(", {landmark}", string.Empty))))
                {
                    // Zone templates 10177 and 10178 are lowercased and stripped of "{unit_name}:
                    // " and ", {landmark}" so their fixed text can be searched for.
                    // AdditionalParam records which template matched, 1 for 10177 and 2 for 10178.
                    if (sFirstPart.Contains(_htLanguageFile.Entries[10177].ToLower().Replace("{unit_name}: ", string.Empty).Replace(", {landmark}", string.Empty)))
                    {
                        nAdditionalParam = 1;
                    }
                    else if (sFirstPart.Contains(_htLanguageFile.Entries[10178].ToLower().Replace("{unit_name}: ", string.Empty).Replace(", {landmark}", string.Empty)))
                    {
                        nAdditionalParam = 2;
                    }
                    else
                    {
                        nAdditionalParam = 0;
                    }
                    return EReportType.Zone;
                }                 
                else if (sFirstPart.Contains(_htLanguageFile.Entries[133]))
                {
                    // Power is tested only after every movement, trip and zone test has failed.
                    return EReportType.Power;
                }
                else if (sFirstPart.ToLower().Contains(_htLanguageFile.Entries[184].ToString()) && sFirstPart.ToLower().Contains(" on detected"))
                {
                    // Entry 184 with " on detected" or " off detected" gives SensorOn or
                    // SensorOff; the word "input" with the same endings gives InputOn or InputOff.
                    return EReportType.SensorOn;
                }
                else if (sFirstPart.ToLower().Contains(_htLanguageFile.Entries[184].ToString()) && sFirstPart.ToLower().Contains(" off detected"))
                {
                    return EReportType.SensorOff;
                }
                else if (sFirstPart.ToLower().Contains("input") && sFirstPart.ToLower().Contains(" on detected"))
                {
                    return EReportType.InputOn;
                }
                else if (sFirstPart.ToLower().Contains("input") && sFirstPart.ToLower().Contains(" off detected"))
                {
                    return EReportType.InputOff;
                }
                else if (sFirstPart.ToLower().Contains(_htLanguageFile.Entries[48].ToLower()) && sFirstPart.ToLower().Contains(_htLanguageFile.Entries[62].ToLower()))
                {
                    // Entries 48 and 62, lowercased, must both appear. This test comes before the
                    // fixed English idle headers, so a message fitting both is IdleAlarm.
                    return EReportType.IdleAlarm;
                }
                else if (sFirstPart.ToLower().Contains(_idleStartHeader))
                {
                    // Fixed English headers for idle and speed events, tested in this order.
                    return EReportType.IdleStart;
                }
                else if (sFirstPart.ToLower().Contains(_idlePeriodicHeader))
                {
                    return EReportType.IdlePeriodic;
                }
                else if (sFirstPart.ToLower().Contains(_idleEndHeader))
                {
                    return EReportType.IdleEnd;
                }
                else if (sFirstPart.ToLower().Contains(_speedPeriodicHeader))
                {
                    return EReportType.SpeedPeriodic;
                }
                else if (sFirstPart.ToLower().Contains(_speedEndHeader))
                {
                    return EReportType.SpeedEnd;
                }
                else if (sSecondPartComma.ToLower().Contains(_fuelTheftHeader))
                {
                    // Fuel theft is recognised from the second comma part only.
                    return EReportType.FuelTheft;
                }
                else if (sFirstPart.ToLower().Contains("powercut"))
                {
                    //Some GT800 reports are incorrectly parsed as LowPower alarms,
                    return EReportType.InputOn;
                }
            }
            return EReportType.Info;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Copies the trip pattern groups into a TripReport. Numbers go through double.Parse and
        /// int.Parse under the thread culture, and non-numeric text throws.
        /// </summary>
        private void GetTripReportDetails(TripReport lrTripLocationReport, DateTime smsTimeStamp, Match match)
        {
            lrTripLocationReport.Start_Landmark = match.Groups["StartLD"].Value;
            lrTripLocationReport.End_Landmark = match.Groups["EndLD"].Value;

            // Groups are never null, so each piece is appended with ", " even when empty: StartLD
            // "A" with no other pieces gives "A, , , ".
            if (match.Groups["StartLD2"] != null)
            {
                lrTripLocationReport.Start_Landmark = lrTripLocationReport.Start_Landmark + ", " + match.Groups["StartLD2"].Value.ToString();
            }

            if (match.Groups["StartLD3"] != null)
            {
                lrTripLocationReport.Start_Landmark = lrTripLocationReport.Start_Landmark + ", " + match.Groups["StartLD3"].Value.ToString();
            }

            if (match.Groups["StartLD4"] != null)
            {
                lrTripLocationReport.Start_Landmark = lrTripLocationReport.Start_Landmark + ", " + match.Groups["StartLD4"].Value.ToString();
            }

            if (match.Groups["EndLD2"] != null)
            {
                lrTripLocationReport.End_Landmark = lrTripLocationReport.End_Landmark + ", " + match.Groups["EndLD2"].Value.ToString();
            }

            if (match.Groups["EndLD3"] != null)
            {
                lrTripLocationReport.End_Landmark = lrTripLocationReport.End_Landmark + ", " + match.Groups["EndLD3"].Value.ToString();
            }

            if (match.Groups["EndLD4"] != null)
            {
                lrTripLocationReport.End_Landmark = lrTripLocationReport.End_Landmark + ", " + match.Groups["EndLD4"].Value.ToString();
            }

            // One unit decision, TripDistUnit compared with entry 23, sets the factor for trip
            // distance, both speeds and both point distances.
            bool isTripKM = match.Groups["TripDistUnit"].Value == _htLanguageFile.Entries[23].ToString();

            if (match.Groups["TripDist"].Value != null && match.Groups["TripDist"].Value.Length > 0)
            {
                if (!isTripKM)
                {
                    // The factor is 1000 when the unit is not entry 23 and 1609.3 when it is, so
                    // 12.5 becomes 12500 or 20116.25.
                    lrTripLocationReport.Trip_Distance = (double.Parse(match.Groups["TripDist"].Value) * 1000);
                    lrTripLocationReport.Max_Speed = (double.Parse(match.Groups["MaxSpd"].Value) * 1000);
                    lrTripLocationReport.Avg_Speed = (double.Parse(match.Groups["AvgSpd"].Value) * 1000);
                }
                else
                {
                    lrTripLocationReport.Trip_Distance = (double.Parse(match.Groups["TripDist"].Value) * 1609.3);
                    lrTripLocationReport.Max_Speed = (double.Parse(match.Groups["MaxSpd"].Value) * 1609.3);
                    lrTripLocationReport.Avg_Speed = (double.Parse(match.Groups["AvgSpd"].Value) * 1609.3);
                }
            }

            DateTime dtTemp;
            // Times are rewritten as HH:mm, dropping seconds; a time that fails to parse leaves
            // the field unset.
            if (DateTime.TryParse(match.Groups["StartTime"].Value, out dtTemp))
            {
                lrTripLocationReport.Start_Time = dtTemp.ToString("HH:mm");
            }

            if (DateTime.TryParse(match.Groups["EndTime"].Value, out dtTemp))
            {
                lrTripLocationReport.End_Time = dtTemp.ToString("HH:mm");
            }

            TimeSpan TimetoConv;
            string[] splittedtripTimes;
            if (!string.IsNullOrEmpty(match.Groups["TripTime"].Value))
            {
                splittedtripTimes = match.Groups["TripTime"].Value.Split(new char[] { ':' });
                if (splittedtripTimes.Length == 2)
                {
                    // Hours of 24 or more roll into days: "27:05" becomes 1 day 3 h 5 min and is
                    // written "01:03:05". Below one day no day prefix is written, as in "03:05".
                    TimetoConv = new TimeSpan(int.Parse(splittedtripTimes[0]), int.Parse(splittedtripTimes[1]), 0);
                    string sDay = TimetoConv.Days != 0 ? TimetoConv.Days.ToString("D2") + ":" : "";
                    string sHour = TimetoConv.Hours.ToString("D2") + ":";
                    string sMin = TimetoConv.Minutes.ToString("D2");
                    lrTripLocationReport.Trip_Time = sDay + sHour + sMin;
                }
            }

            string[] splittedidleTimes;
            if (!string.IsNullOrEmpty(match.Groups["IdleTime"].Value))
            {
                splittedidleTimes = match.Groups["IdleTime"].Value.Split(new char[] { ':' });
                if (splittedidleTimes.Length == 2)
                {
                    // Idle time allows up to five hour digits: "125:30" gives 5 days 5 h 30 min,
                    // written "05:05:30", and 100 days or more print three day digits.
                    TimetoConv = new TimeSpan(int.Parse(splittedidleTimes[0]), int.Parse(splittedidleTimes[1]), 0);
                    string sDay = TimetoConv.Days != 0 ? TimetoConv.Days.ToString("D2") + ":" : "";
                    string sHour = TimetoConv.Hours.ToString("D2") + ":";
                    string sMin = TimetoConv.Minutes.ToString("D2");
                    lrTripLocationReport.Idle_Time = sDay + sHour + sMin;
                }
            }

            // A point distance is set only when distance, unit and bearing all matched. Its own
            // unit text is not compared; the trip unit decides the factor.
            if (!string.IsNullOrEmpty(match.Groups["StartDist"].Value) && !string.IsNullOrEmpty(match.Groups["StartDistUnit"].Value) && !string.IsNullOrEmpty(match.Groups["StartBearing"].Value))
            {
                if (!isTripKM)
                {
                    lrTripLocationReport.Start_Distance = (double.Parse(match.Groups["StartDist"].Value) * 1000);
                }
                else
                {
                    lrTripLocationReport.Start_Distance = (double.Parse(match.Groups["StartDist"].Value) * 1609.3);
                }

                lrTripLocationReport.Start_Bearing = match.Groups["StartBearing"].Value;
            }

            // Coordinates are kept as the matched strings, and only in pairs.
            if (!string.IsNullOrEmpty(match.Groups["StartLat"].Value) && !string.IsNullOrEmpty(match.Groups["StartLong"].Value))
            {
                lrTripLocationReport.Start_Latitude = match.Groups["StartLat"].Value;
                lrTripLocationReport.Start_Longitude = match.Groups["StartLong"].Value;
            }

            if (!string.IsNullOrEmpty(match.Groups["EndDist"].Value) && !string.IsNullOrEmpty(match.Groups["EndDistUnit"].Value) && !string.IsNullOrEmpty(match.Groups["EndBrng"].Value))
            {
                if (!isTripKM)
                {
                    lrTripLocationReport.End_Distance = (double.Parse(match.Groups["EndDist"].Value) * 1000);
                }
                else
                {
                    lrTripLocationReport.End_Distance = (double.Parse(match.Groups["EndDist"].Value) * 1609.3);
                }
                lrTripLocationReport.End_Bearing = match.Groups["EndBrng"].Value;
            }

            if (!string.IsNullOrEmpty(match.Groups["EndLat"].Value) && !string.IsNullOrEmpty(match.Groups["EndLong"].Value))
            {
                lrTripLocationReport.End_Latitude = match.Groups["EndLat"].Value;
                lrTripLocationReport.End_Longitude = match.Groups["EndLong"].Value;
            }
        }

        /// <summary>
        /// Copies the base-layout groups into a MainReport. Fields stay unset (null) when their
        /// groups are empty, which Parse then uses to detect a report without a position.
        /// </summary>
        private void GetGenericReportDetails(MainReport mrRep, DateTime smsTimeStamp, Match match)
        {
            #region First segment Parsing

            // Landmark covers all pieces with their separators, so it ends with ", ": two pieces
            // give "A, B, ".
            mrRep.Landmark = match.Groups["Landmark"].Value;
            bool isDistKM = false;
            if (!string.IsNullOrEmpty(match.Groups["Dist"].Value) &&
                !string.IsNullOrEmpty(match.Groups["DistUnit"].Value) &&
                !string.IsNullOrEmpty(match.Groups["Bearing"].Value))
            {
                // Distance uses entry 23 to choose between factors 1609.3 and 1000; speed below
                // uses entry 24 for the same choice.
                isDistKM = match.Groups["DistUnit"].Value == _htLanguageFile.Entries[23].ToString();

                if (!isDistKM)
                {
                    mrRep.Distance = (double.Parse(match.Groups["Dist"].Value) * 1000);
                }
                else
                {
                    mrRep.Distance = (double.Parse(match.Groups["Dist"].Value) * 1609.3);
                }

                mrRep.Bearing = match.Groups["Bearing"].Value;
            }
            #endregion

            #region Second segment Parsing
            if (!string.IsNullOrEmpty(match.Groups["Lat"].Value) && !string.IsNullOrEmpty(match.Groups["Long"].Value))
            {
                mrRep.Latitude = match.Groups["Lat"].Value;
                mrRep.Longitude = match.Groups["Long"].Value;
            }
            #endregion

            #region Third and fourth segments Parsing
            if (!string.IsNullOrEmpty(match.Groups["Dir"].Value) &&
                !string.IsNullOrEmpty(match.Groups["Spd"].Value) &&
                !string.IsNullOrEmpty(match.Groups["SpdUnit"].Value))
            {
                isDistKM = match.Groups["SpdUnit"].Value == _htLanguageFile.Entries[24].ToString();

                if (!isDistKM)
                {
                    // A speed of 60 with a unit other than entry 24 becomes 60000; with entry 24
                    // it becomes 96558.
                    mrRep.Speed = (double.Parse(match.Groups["Spd"].Value) * 1000);
                }
                else
                {
                    mrRep.Speed = (double.Parse(match.Groups["Spd"].Value) * 1609.3);
                }
                mrRep.Direction = match.Groups["Dir"].Value;
            }
            #endregion

            #region fifth segment
            if (!string.IsNullOrEmpty(match.Groups["Accel"].Value))
            {
                // Force keeps the text with its unit, for example "-0.350 G".
                mrRep.Force = match.Groups["Accel"].Value;
            }
            #endregion

            // This marker can be replaced later, when Parse writes joined analog values to
            // Info_Details.
            if (match.Groups["Header"].ToString().ToLower().Contains("temperature limit detected"))
            {
                mrRep.Info_Details = "Temperature limit detected";
            }
        }

        /// <summary>
        /// Returns whether any candidate file has the trimmed, lowercased word as an entry value.
        /// </summary>
        private bool ActualLFFromWordExisting(string sWord)
        {
            var ltSearched = from lt in _htLanguageFilesToUse
                             where lt.Entries.ContainsValue(sWord.Trim().ToLowerInvariant())
                             select lt;
            LanguageFile ltFinal = null;
            if (ltSearched.Count() > 0)
            {
                //prefer english
                foreach (var item in ltSearched)
                {
                    if (item.Name.ToLower().Contains("english"))
                    {
                        ltFinal = item;
                        break;
                    }
                }

                if (ltFinal == null)
                {
                    ltFinal = ltSearched.FirstOrDefault();
                }
            }

            if (ltFinal != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets _htLanguageFile to the first candidate whose entries contain a word of the
        /// fragment. Text with commas is tried piece by piece, then word by word. Text with spaces
        /// is tried whole and by its last word, first among files named after DeviceTypeString,
        /// then among all files, then whole and by its first word. A single word is looked up as it
        /// is. When nothing matches, the fallback file is used.
        /// </summary>
        private void GetActualLF(string sValue)
        {
            // In this branch _htLanguageFile is assigned only on a hit, so without one it keeps
            // the file chosen for the previous fragment or message, and the word-by-word pass runs
            // only if it is still null.
            if (sValue.Contains(','))
            {
                var splittedParts = sValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (splittedParts.Length > 0)
                {
                    for (int i = 0; i <= splittedParts.Length - 1; i++)
                    {
                        if (ActualLFFromWordExisting(splittedParts[i].Replace(',', ' ')))
                        {
                            _htLanguageFile = _htLanguageFilesToUse.Where(lt => lt.Entries.ContainsValue(splittedParts[i].Replace(',', ' ').ToLowerInvariant())).FirstOrDefault();
                            if (_htLanguageFile != null)
                            {
                                break;
                            }
                        }
                    }
                }

                if (_htLanguageFile == null)
                {
                    splittedParts = sValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    if (splittedParts.Length > 0)
                    {
                        for (int i = 0; i <= splittedParts.Length - 1; i++)
                        {
                            if (ActualLFFromWordExisting(splittedParts[i].Replace(',', ' ')))
                            {
                                _htLanguageFile = _htLanguageFilesToUse.Where(lt => lt.Entries.ContainsValue(splittedParts[i].Replace(',', ' ').ToLowerInvariant())).FirstOrDefault();
                                if (_htLanguageFile != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (sValue.Contains(" "))
            {
                // Example: "unit: vehicle parked" is tried whole and as "parked".
                if (!string.IsNullOrEmpty(_deviceTypeString))
                {
                    _htLanguageFile = _htLanguageFilesToUse.Where(lt => (lt.Entries.ContainsValue(sValue.ToLowerInvariant()) ||
                                                                         lt.Entries.ContainsValue(sValue.Substring(sValue.LastIndexOf(" ") + 1).ToLowerInvariant())) && lt.Name.ToLower().Contains(_deviceTypeString.ToLower())).FirstOrDefault();
                }

                if (_htLanguageFile == null)
                {
                    _htLanguageFile = _htLanguageFilesToUse.Where(lt => (lt.Entries.ContainsValue(sValue.ToLowerInvariant()) || lt.Entries.ContainsValue(sValue.Substring(sValue.LastIndexOf(" ") + 1).ToLowerInvariant()))).FirstOrDefault();
                }

                if (_htLanguageFile == null)
                {
                    // Last attempt, with the whole fragment or its first word and no
                    // DeviceTypeString preference.
                    _htLanguageFile = _htLanguageFilesToUse.Where(lt => (lt.Entries.ContainsValue(sValue.ToLowerInvariant()) || lt.Entries.ContainsValue(sValue.Substring(0, sValue.IndexOf(" ") + 1).Trim().ToLowerInvariant()))).FirstOrDefault();
                }
            }
            else
            {
                // A fragment with no commas or spaces must equal an entry value after lowercasing.
                _htLanguageFile = _htLanguageFilesToUse.Where(lt => lt.Entries.ContainsValue(sValue.ToLowerInvariant())).FirstOrDefault();
            }

            // The fallback is found once, as the first candidate with the value "parked", unless
            // Language was set.
            if (_htOrigLanguageFile == null)
            {
                _htOrigLanguageFile = _htLanguageFilesToUse.Where(lt => lt.Entries.ContainsValue("parked")).FirstOrDefault();
            }

            if (_htLanguageFile == null)
            {
                _htLanguageFile = _htOrigLanguageFile;
            }
        }

        /// <summary>
        /// Returns the first candidate whose name contains DeviceLFName, compared case-sensitively.
        /// Names of three characters or fewer are ignored and give null.
        /// </summary>
        private LanguageFile GetActualLanguageFileFromLFName()
        {
            LanguageFile lfRes;
            if (!string.IsNullOrEmpty(_deviceLFName) && _deviceLFName.Length > 3)
            {
                lfRes = _htLanguageFilesToUse.Where(f => f.Name.Contains(_deviceLFName)).FirstOrDefault();
                return lfRes;
            }
            return null;
        }

        /// <summary>
        /// Same parsing as GetActualDate, but month words come from lfFile; a null file gives the
        /// current time.
        /// </summary>
        private DateTime GetActualDateFromLFName(string sActualDate, LanguageFile lfFile)
        {
            try
            {
                if (lfFile != null)
                {
                    int nHour = 0, nMin = 0, nSec = 0, nMonth = 1, nDay = 1;

                    bool isMonthFound = false;

                    string[] arrStrs = sActualDate.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Expects exactly three space-separated tokens: a clock of two or three
                    // ':'-separated numbers, a month word and a day number. Any other shape gives
                    // the current time.
                    if (arrStrs.Length == 3)
                    {
                        var arrClock = arrStrs[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (arrClock.Length == 2 || arrClock.Length == 3)
                        {
                            // Clock numbers that fail to parse are ignored and leave hour, minute
                            // or second at 0.
                            try
                            {
                                nHour = int.Parse(arrClock[0]);
                                nMin = int.Parse(arrClock[1]);
                                if (arrClock.Length == 3)
                                {
                                    nSec = int.Parse(arrClock[2]);
                                }
                            }
                            catch { }

                            // The key of the first entry whose value equals the lowercased month
                            // word becomes the month number. A key outside 1 to 12 makes the
                            // DateTime constructor throw, which is handled below; an unknown word
                            // gives the current time.
                            foreach (var mon in lfFile.Entries)
                            {
                                if (arrStrs[1].ToLowerInvariant().Equals(mon.Value))
                                {
                                    nMonth = mon.Key;
                                    isMonthFound = true;
                                    break;
                                }
                            }

                            // A non-numeric day throws FormatException, which this method does not
                            // catch.
                            nDay = int.Parse(arrStrs[2]);

                            if (isMonthFound)
                            {
                                // A December timestamp read during January gets the previous year;
                                // every other month gets the current year.
                                if (nMonth == 12 && DateTime.Now.Month == 1)
                                {
                                    return new DateTime(DateTime.Now.Year - 1, nMonth, nDay, nHour, nMin, nSec);
                                }
                                else
                                {
                                    return new DateTime(DateTime.Now.Year, nMonth, nDay, nHour, nMin, nSec);
                                }
                            }
                            else
                            {
                                return DateTime.Now;
                            }
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // An impossible date, such as day 31 in a 30-day month, falls back to
                // DateTime.TryParse of the whole text under the thread culture, and then to the
                // current time.
                DateTime dt = DateTime.Now;
                if (DateTime.TryParse(sActualDate, out dt))
                {
                    return dt;
                }
            }
            return DateTime.Now; //catch all for lastknown
        }

        /// <summary>
        /// Parses "clock month day" timestamps using month words from the current language file. It
        /// returns the current time for any other shape or an unknown month.
        /// </summary>
        private DateTime GetActualDate(string sActualDate)
        {
            try
            {
                int nHour = 0, nMin = 0, nSec = 0, nMonth = 1, nDay = 1;

                bool isMonthFound = false;

                string[] arrStrs = sActualDate.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrStrs.Length == 3)
                {
                    var arrClock = arrStrs[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (arrClock.Length == 2 || arrClock.Length == 3)
                    {
                        try
                        {
                            nHour = int.Parse(arrClock[0]);
                            nMin = int.Parse(arrClock[1]);
                            if (arrClock.Length == 3)
                            {
                                nSec = int.Parse(arrClock[2]);
                            }
                        }
                        catch { }

                        // Reads the current language file, so a null _htLanguageFile throws
                        // NullReferenceException, which is not caught here.
                        foreach (var mon in _htLanguageFile.Entries)
                        {
                            if (arrStrs[1].ToLowerInvariant().Equals(mon.Value))
                            {
                                nMonth = mon.Key;
                                isMonthFound = true;
                                break;
                            }
                        }

                        nDay = int.Parse(arrStrs[2]);

                        if (isMonthFound)
                        {
                            if (nMonth == 12 && DateTime.Now.Month == 1)
                            {
                                return new DateTime(DateTime.Now.Year - 1, nMonth, nDay, nHour, nMin, nSec);
                            }
                            else
                            {
                                return new DateTime(DateTime.Now.Year, nMonth, nDay, nHour, nMin, nSec);
                            }
                        }
                        else
                        {
                            return DateTime.Now;
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                DateTime dt = DateTime.Now;
                if (DateTime.TryParse(sActualDate, out dt))
                {
                    return dt;
                }
            }
            return DateTime.Now; //catch all for lastknown
        }

        /// <summary>
        /// Returns a value one year earlier when the time lies in the future, falls in December and
        /// the clock is in January, with milliseconds set to 0. Every other value, and null, passes
        /// through unchanged.
        /// </summary>
        private DateTime? yearChangeDateTimeFix(DateTime? dt)
        {
            if (dt == null)
            {
                return null;
            }
            else if (dt.Value > DateTime.Now)
            {
                if (dt.Value.Month == 12 && DateTime.Now.Month == 1)
                {
                    return new DateTime(DateTime.Now.Year - 1, dt.Value.Month, dt.Value.Day, dt.Value.Hour, dt.Value.Minute, dt.Value.Second, 0);
                }
            }

            return dt;
        }
                
        /// <summary>
        /// Returns the named group, for example "IMEI" or "Firmware", from a firmware reply. An
        /// unknown group name or a message that does not fit gives an empty string.
        /// </summary>
        public string GetVersionDetails(string sFirmwarePart, string sFirmwareMessage)
        {
            Match m = _rgxFirmwareReport.Match(sFirmwareMessage);
            if (m.Success && m.Groups[sFirmwarePart] != null)
            {
                return m.Groups[sFirmwarePart].Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// True when the whole message fits the firmware reply pattern.
        /// </summary>
        public bool IsFirmwareResponse(string sMessage)
        {
            Match m = _rgxFirmwareReport.Match(sMessage);
            if (m.Success)
            {
                return true;
            }
            return false;
        }

        public LocationReport ProcessArabicReport(string sMessage, int nDevID)
        {
            LocationReport lrRes = null;

            string[] splittedParts = null;
            try
            {
                splittedParts = sMessage.Split(new char[] { ',' });
            }
            catch (Exception ex)
            {
                throw ex;
            }  

            return lrRes;
        }

        /// <summary>
        /// Reads a group of the match left by the latest Parse. It is empty before any Parse, after
        /// an early failure, or for an unknown group.
        /// </summary>
        public string GetFieldValue(string regExGroupValue)
        {
            if (match != null && match.Groups[regExGroupValue] != null)
            {
                return match.Groups[regExGroupValue].Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns "a,b" or "a,b,c,d" built from comma fields that contain '.', are at least seven
        /// characters long and parse as en-US decimals; any other count gives an empty string.
        /// Example: fields " 14.599512" and " 120.984222" give "14.599512,120.984222", and a third
        /// such field gives an empty string.
        /// </summary>
        internal string TryGetCoordinatesAsOtherInfo(string sMessage)
        {
            string[] splittedString = sMessage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string sRawStringFormat = string.Empty;
            List<decimal> lsResultCoordinates = new List<decimal>();
            decimal decTemp;
            foreach (var item in splittedString)
            {
                if (item.Contains('.') && item.Length >= 7)
                {
                    decTemp = new decimal(0);
                    // NumberStyles.Any also accepts signs, currency symbols and exponents.
                    bool isCnvt = decimal.TryParse(item.Trim(), NumberStyles.Any, CultureInfo.CreateSpecificCulture("en-US"), out decTemp);
                    if (isCnvt)
                    {
                        lsResultCoordinates.Add(decTemp);
                    }
                }
            }

            if (lsResultCoordinates.Count == 2)
            {
                return lsResultCoordinates[0] + "," + lsResultCoordinates[1];
            }
            else if (lsResultCoordinates.Count == 4)
            {
                return lsResultCoordinates[0] + "," + lsResultCoordinates[1] + "," + lsResultCoordinates[2] + "," + lsResultCoordinates[3];
            }

            return string.Empty;
        }

        /// <summary>
        /// Parses a comma-separated list of "name lat long radius" places into enabled
        /// CustomLandmark entries for the device. Items that do not fit are skipped, and a list
        /// with no fitting item gives null rather than an empty list.
        /// </summary>
        public List<CustomLandmark> TryParseListPlaces(string source, int nDeviceID)
        {
            try
            {
                List<CustomLandmark> lcResult = null;
                string[] splittedPlaces = source.Split(new char[] { ',' });
                foreach (var item in splittedPlaces)
                {
                    // Example: "Depot 14.599512 120.984222 0.50" gives name "Depot", latitude and
                    // longitude rounded to five decimals (14.59951, 120.98422) and radius 0.5. The
                    // radius needs a decimal point, and a space after a comma stays at the start
                    // of the name.
                    Regex rg = new Regex(@"(?<Landmark>[^,]*?) (?<Lat>-?[1-9]?\d\.\d{1,6}) (?<Long>-?[1-8]?\d{1,2}\.\d{1,6}) (?<Radius>-?[1-8]?\d{1,2}\.\d{1,6})");
                    Match m = rg.Match(item);
                    if (m.Success && m.Groups["Landmark"] != null && m.Groups["Lat"] != null && m.Groups["Long"] != null)
                    {
                        CustomLandmark cusLandmark = new CustomLandmark();
                        cusLandmark.PlaceName = m.Groups["Landmark"].Value;
                        // float.Parse follows the current thread culture.
                        cusLandmark.Latitude = (Math.Round(float.Parse(m.Groups["Lat"].Value), 5));
                        cusLandmark.Longitude = (Math.Round(float.Parse(m.Groups["Long"].Value), 5));
                        cusLandmark.DeviceID = nDeviceID;
                        cusLandmark.IsEnabled = true;
                        cusLandmark.Radius = (float.Parse(m.Groups["Radius"].Value));
                        if (lcResult == null)
                        {
                            lcResult = new List<CustomLandmark>();
                        }
                        lcResult.Add(cusLandmark);
                    }
                }
                return lcResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the value after the first colon of the first comma field whose label equals
        /// fieldReturn, ignoring case. Fields are cut at every colon, so "Time: 14:05" gives "14".
        /// No match, or a matching field with nothing after its colon, gives an empty string.
        /// </summary>
        public string TryParseSystemStatusGetField(string message, string fieldReturn)
        {
            string[] splittedMessage;
            string[] splittedFieldValue;

            try
            {
                splittedMessage = message.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in splittedMessage)
                {
                    // The substring test only narrows the search; the exact label comparison
                    // follows.
                    if (item.ToLower().Contains(fieldReturn.ToLower()))
                    {
                        splittedFieldValue = item.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (splittedFieldValue.Length > 0 && splittedFieldValue[0].ToLower().Trim() == fieldReturn.ToLower())
                        {
                            return splittedFieldValue[1].Trim();
                        }
                    }
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes the text in parentheses after the first "flag:(" in the message as Cloud_Id, once
        /// a trailing " EOF" and any other " EOF" in the message have been removed. Example:
        /// "GPRS:(abc12)" gives "abc12"; no match gives null.
        /// </summary>
        public DeviceCloud TryParseCloudID(string Message)
        {
            if (Message.EndsWith(" EOF"))
            {
                Message = Message.Replace(" EOF", string.Empty);
            }
            Regex rg = new Regex(@"(?<GPRSFlag>[^,]*?):\((?<CloudID>[^,]*?)\)");
            Match m = rg.Match(Message);
            if (m.Success && m.Groups["GPRSFlag"] != null && m.Groups["CloudID"] != null)
            {
                DeviceCloud dvcResult = new DeviceCloud();
                dvcResult.Cloud_Id = m.Groups["CloudID"].Value;
                return dvcResult;
            }
            return null;
        }

        /// <summary>
        /// Reads "label: name(id)" from the start of the text. The name keeps any space before the
        /// parenthesis, so "D: X (7)" gives name "X " and id "7". Returns null when the shape does
        /// not fit.
        /// </summary>
        private DeviceDriver GetDriverDetails(string driverInfoPart)
        {
            Regex rg = new Regex(@"^(?<Name>[^:]*?): (?<DriverName>[^,]*?)\((?<DriverID>[^,]*?)\)");
            Match m = rg.Match(driverInfoPart);
            if (m.Success && m.Groups["DriverID"] != null)
            {
                DeviceDriver ddDriver = new DeviceDriver();
                ddDriver.DriverID = m.Groups["DriverID"].Value;
                if (m.Groups["DriverName"] != null)
                {
                    ddDriver.DriverName = m.Groups["DriverName"].Value;
                }

                return ddDriver;
            }

            return null;
        }

        /// <summary>
        /// Reads the driver from a whole status message through kStatusWithDriver, with
        /// DriverLiterals inserted as regex text. Returns null when the message does not fit.
        /// </summary>
        private DeviceDriver GetDriverDetailsOfInfoReport(string driverInfoPart)
        {
            string f_driverMatch = kStatusWithDriver.Replace("DRIVER_NAME_LITERAL", _driverLiterals);

            Regex rg = new Regex(f_driverMatch);
            Match m = rg.Match(driverInfoPart);
            if (m.Success && m.Groups["DriverID"] != null)
            {
                DeviceDriver ddDriver = new DeviceDriver();
                ddDriver.DriverID = m.Groups["DriverID"].Value;
                if (m.Groups["DriverName"] != null)
                {
                    ddDriver.DriverName = m.Groups["DriverName"].Value;
                }

                return ddDriver;
            }

            return null;
        }

        /// <summary>
        /// Builds the status pattern with the given literal as regex text and returns the Match,
        /// successful or not. Callers must check Success before reading TempsensorValue or
        /// TempsensorID.
        /// </summary>
        public static Match GetTempSensorMatchFromStatus(string message, string tempsensorLiterals)
        {
            string f_tempSensorMatch = kStatusWithTempsensor.Replace("TEMPSENSOR_LITERAL", tempsensorLiterals);

            Regex rg = new Regex(f_tempSensorMatch, RegexOptions.IgnoreCase);
            Match m = rg.Match(message);
            return m;
        }

        /// <summary>
        /// Returns each item of an analog-module list reply, trimmed of commas and spaces, or null
        /// when the message is not from the analog module or does not fit kAnalogListReport.
        /// Example: "U: Analog, 1.20 V (10%), 2.40 V (20%), " followed by a timestamp gives "1.20 V
        /// (10%)" and "2.40 V (20%)".
        /// </summary>
        public List<string> GetAnalogCalibrationMap(string sMessage)
        {
            string[] splittedParts = sMessage.Split(new char[] { ',' });
            if (!IsAnalogSetupMessage(sMessage))
            {
                return null;
            }

            var rgx = new Regex(kAnalogListReport);
            var lsAnalogs = new List<string>();
            
            var m = rgx.Match(sMessage);
            if (!m.Success)
            {
                return null;
            }

            // Captures holds every repetition of AnalogData, not only the last one that Value
            // would return.
            var groups = m.Groups["AnalogData"].Captures;

            char[] charTrimming = new char[] { ',', ' ' };
            string anaVal;
            foreach (Capture capture in groups)
            {
                anaVal = capture.Value;
                lsAnalogs.Add(anaVal.Trim(charTrimming));
            }

            return lsAnalogs;
        }

        /// <summary>
        /// Returns the value of a MinVoltage reply from the analog module. The result is null when
        /// the module, the second comma field's prefix or the value does not fit, but 0 when the
        /// prefix fits and the pattern as a whole does not match.
        /// </summary>
        public double? GetAnalogMinVoltage(string sMessage)
        {
            string[] splittedParts = sMessage.Split(new char[] { ',' });
            if (!IsAnalogSetupMessage(sMessage))
            {
                return null;
            }

            // A message with no comma throws IndexOutOfRangeException here, since
            // IsAnalogSetupMessage does not require one.
            string sHeader = splittedParts[1].Trim().ToLower();
            if (!sHeader.StartsWith(_analogMinVoltageReportHeader))
            {
                return null;
            }

            var rgx = new Regex(kAnalogMinVoltage);
            var m = rgx.Match(sMessage);

            double minVoltage = 0;
            if (m.Success)
            {
                var voltage = m.Groups["MinVoltage"].Value;

                if (string.IsNullOrEmpty(voltage))
                {
                    return null;
                }

                if (!double.TryParse(voltage, out minVoltage))
                {
                    return null;
                }
            }

            return minVoltage;
        }

        /// <summary>
        /// Same flow as GetAnalogMinVoltage, for MaxVoltage replies.
        /// </summary>
        public double? GetAnalogMaxVoltage(string sMessage)
        {
            string[] splittedParts = sMessage.Split(new char[] { ',' });
            if (!IsAnalogSetupMessage(sMessage))
            {
                return null;
            }

            string sHeader = splittedParts[1].Trim().ToLower();
            if (!sHeader.StartsWith(_analogMaxVoltageReportHeader))
            {
                return null;
            }

            var rgx = new Regex(kAnalogMaxVoltage);
            var m = rgx.Match(sMessage);

            double maxVoltage = 0;
            if (m.Success)
            {
                var voltage = m.Groups["MaxVoltage"].Value;

                if (string.IsNullOrEmpty(voltage))
                {
                    return null;
                }

                if (!double.TryParse(voltage, out maxVoltage))
                {
                    return null;
                }
            }

            return maxVoltage;
        }

        /// <summary>
        /// Same flow as GetAnalogMinVoltage, for MinRange replies.
        /// </summary>
        public double? GetAnalogMinRange(string sMessage)
        {
            string[] splittedParts = sMessage.Split(new char[] { ',' });
            if (!IsAnalogSetupMessage(sMessage))
            {
                return null;
            }

            string sHeader = splittedParts[1].Trim().ToLower();
            if (!sHeader.StartsWith(_analogMinRangeReportHeader))
            {
                return null;
            }

            var rgx = new Regex(kAnalogMinRange);
            var m = rgx.Match(sMessage);

            double minRange = 0;
            if (m.Success)
            {
                var range = m.Groups["MinRange"].Value;

                if (string.IsNullOrEmpty(range))
                {
                    return null;
                }

                if (!double.TryParse(range, out minRange))
                {
                    return null;
                }
            }

            return minRange;
        }

        /// <summary>
        /// Same flow as GetAnalogMinVoltage, for MaxRange replies.
        /// </summary>
        public double? GetAnalogMaxRange(string sMessage)
        {
            string[] splittedParts = sMessage.Split(new char[] { ',' });
            if (!IsAnalogSetupMessage(sMessage))
            {
                return null;
            }

            string sHeader = splittedParts[1].Trim().ToLower();
            if (!sHeader.StartsWith(_analogMaxRangeReportHeader))
            {
                return null;
            }

            var rgx = new Regex(kAnalogMaxRange);
            var m = rgx.Match(sMessage);

            double maxRange = 0;
            if (m.Success)
            {
                var range = m.Groups["MaxRange"].Value;

                if (string.IsNullOrEmpty(range))
                {
                    return null;
                }

                if (!double.TryParse(range, out maxRange))
                {
                    return null;
                }
            }

            return maxRange;
        }

        /// <summary>
        /// Returns the unit text from a Unit reply. It is null when the module or prefix does not
        /// fit, when the pattern does not match, or when it matches with an empty unit.
        /// </summary>
        public string GetAnalogUnit(string sMessage)
        {
            string[] splittedParts = sMessage.Split(new char[] { ',' });
            if (!IsAnalogSetupMessage(sMessage))
            {
                return null;
            }

            string sHeader = splittedParts[1].Trim().ToLower();
            if (!sHeader.StartsWith(_analogUnitReportHeader))
            {
                return null;
            }


            var rgx = new Regex(kAnalogUnit);
            var m = rgx.Match(sMessage);

            string sUnit = null;
            if (m.Success)
            {
                sUnit = m.Groups["Unit"].Value;

                if (string.IsNullOrEmpty(sUnit))
                {
                    return null;
                }
            }

            return sUnit;
        }

        /// <summary>
        /// True when the text after the last colon of the first comma field contains "analog" in
        /// any case; without a colon the whole first field is tested.
        /// </summary>
        public bool IsAnalogSetupMessage(string sMessage)
        {
            string[] splittedParts = sMessage.Split(new char[] { ',' });
            if (splittedParts.Length == 0)
            {
                return false;
            }

            string sModule = splittedParts[0].Split(new char[] { ':' }).LastOrDefault();
            return sModule.ToLower().Contains(_analogReportHeader);
        }

        /// <summary>
        /// Decodes the bytes as ASCII, so bytes above 0x7F become '?', and matches the '#'/'+'
        /// pattern. It returns null for an empty payload and otherwise the Match, whose Success the
        /// caller must check. A null array throws ArgumentNullException.
        /// </summary>
        public static Match ParseLTFRBMessage(byte[] data)
        {
            string sMsg = System.Text.Encoding.ASCII.GetString(data);

            Match m = null; 
            if (!string.IsNullOrEmpty(sMsg))
            {              
                m = _rgxLTFRBReport.Match(sMsg);
            }
            return m;
        }

        #endregion
    }
}
