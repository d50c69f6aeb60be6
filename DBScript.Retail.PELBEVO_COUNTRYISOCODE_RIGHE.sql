INSERT INTO [dbo].[PELBEVO_COUNTRYISOCODE] ([Alpha2], [Alpha3], [NumericCode], [Name])
SELECT v.Alpha2, v.Alpha3, v.NumericCode, v.Name
FROM (SELECT N'IT' AS Alpha2, N'ITA' AS Alpha3, N'380' AS NumericCode, N'Italia' AS Name
    UNION ALL SELECT N'SM' AS Alpha2, N'SMR' AS Alpha3, N'674' AS NumericCode, N'San Marino' AS Name
    UNION ALL SELECT N'VA' AS Alpha2, N'VAT' AS Alpha3, N'336' AS NumericCode, N'Citta del Vaticano' AS Name
    UNION ALL SELECT N'FR' AS Alpha2, N'FRA' AS Alpha3, N'250' AS NumericCode, N'Francia' AS Name
    UNION ALL SELECT N'DE' AS Alpha2, N'DEU' AS Alpha3, N'276' AS NumericCode, N'Germania' AS Name
    UNION ALL SELECT N'ES' AS Alpha2, N'ESP' AS Alpha3, N'724' AS NumericCode, N'Spagna' AS Name
    UNION ALL SELECT N'PT' AS Alpha2, N'PRT' AS Alpha3, N'620' AS NumericCode, N'Portogallo' AS Name
    UNION ALL SELECT N'GB' AS Alpha2, N'GBR' AS Alpha3, N'826' AS NumericCode, N'Regno Unito' AS Name
    UNION ALL SELECT N'IE' AS Alpha2, N'IRL' AS Alpha3, N'372' AS NumericCode, N'Irlanda' AS Name
    UNION ALL SELECT N'NL' AS Alpha2, N'NLD' AS Alpha3, N'528' AS NumericCode, N'Paesi Bassi' AS Name
    UNION ALL SELECT N'BE' AS Alpha2, N'BEL' AS Alpha3, N'056' AS NumericCode, N'Belgio' AS Name
    UNION ALL SELECT N'LU' AS Alpha2, N'LUX' AS Alpha3, N'442' AS NumericCode, N'Lussemburgo' AS Name
    UNION ALL SELECT N'AT' AS Alpha2, N'AUT' AS Alpha3, N'040' AS NumericCode, N'Austria' AS Name
    UNION ALL SELECT N'CH' AS Alpha2, N'CHE' AS Alpha3, N'756' AS NumericCode, N'Svizzera' AS Name
    UNION ALL SELECT N'LI' AS Alpha2, N'LIE' AS Alpha3, N'438' AS NumericCode, N'Liechtenstein' AS Name
    UNION ALL SELECT N'MC' AS Alpha2, N'MCO' AS Alpha3, N'492' AS NumericCode, N'Monaco' AS Name
    UNION ALL SELECT N'DK' AS Alpha2, N'DNK' AS Alpha3, N'208' AS NumericCode, N'Danimarca' AS Name
    UNION ALL SELECT N'SE' AS Alpha2, N'SWE' AS Alpha3, N'752' AS NumericCode, N'Svezia' AS Name
    UNION ALL SELECT N'NO' AS Alpha2, N'NOR' AS Alpha3, N'578' AS NumericCode, N'Norvegia' AS Name
    UNION ALL SELECT N'FI' AS Alpha2, N'FIN' AS Alpha3, N'246' AS NumericCode, N'Finlandia' AS Name
    UNION ALL SELECT N'IS' AS Alpha2, N'ISL' AS Alpha3, N'352' AS NumericCode, N'Islanda' AS Name
    UNION ALL SELECT N'PL' AS Alpha2, N'POL' AS Alpha3, N'616' AS NumericCode, N'Polonia' AS Name
    UNION ALL SELECT N'CZ' AS Alpha2, N'CZE' AS Alpha3, N'203' AS NumericCode, N'Cechia' AS Name
    UNION ALL SELECT N'SK' AS Alpha2, N'SVK' AS Alpha3, N'703' AS NumericCode, N'Slovacchia' AS Name
    UNION ALL SELECT N'HU' AS Alpha2, N'HUN' AS Alpha3, N'348' AS NumericCode, N'Ungheria' AS Name
    UNION ALL SELECT N'SI' AS Alpha2, N'SVN' AS Alpha3, N'705' AS NumericCode, N'Slovenia' AS Name
    UNION ALL SELECT N'HR' AS Alpha2, N'HRV' AS Alpha3, N'191' AS NumericCode, N'Croazia' AS Name
    UNION ALL SELECT N'RO' AS Alpha2, N'ROU' AS Alpha3, N'642' AS NumericCode, N'Romania' AS Name
    UNION ALL SELECT N'BG' AS Alpha2, N'BGR' AS Alpha3, N'100' AS NumericCode, N'Bulgaria' AS Name
    UNION ALL SELECT N'GR' AS Alpha2, N'GRC' AS Alpha3, N'300' AS NumericCode, N'Grecia' AS Name
    UNION ALL SELECT N'CY' AS Alpha2, N'CYP' AS Alpha3, N'196' AS NumericCode, N'Cipro' AS Name
    UNION ALL SELECT N'MT' AS Alpha2, N'MLT' AS Alpha3, N'470' AS NumericCode, N'Malta' AS Name
    UNION ALL SELECT N'EE' AS Alpha2, N'EST' AS Alpha3, N'233' AS NumericCode, N'Estonia' AS Name
    UNION ALL SELECT N'LV' AS Alpha2, N'LVA' AS Alpha3, N'428' AS NumericCode, N'Lettonia' AS Name
    UNION ALL SELECT N'LT' AS Alpha2, N'LTU' AS Alpha3, N'440' AS NumericCode, N'Lituania' AS Name
    UNION ALL SELECT N'AL' AS Alpha2, N'ALB' AS Alpha3, N'008' AS NumericCode, N'Albania' AS Name
    UNION ALL SELECT N'RS' AS Alpha2, N'SRB' AS Alpha3, N'688' AS NumericCode, N'Serbia' AS Name
    UNION ALL SELECT N'ME' AS Alpha2, N'MNE' AS Alpha3, N'499' AS NumericCode, N'Montenegro' AS Name
    UNION ALL SELECT N'BA' AS Alpha2, N'BIH' AS Alpha3, N'070' AS NumericCode, N'Bosnia ed Erzegovina' AS Name
    UNION ALL SELECT N'MK' AS Alpha2, N'MKD' AS Alpha3, N'807' AS NumericCode, N'Macedonia del Nord' AS Name
    UNION ALL SELECT N'MD' AS Alpha2, N'MDA' AS Alpha3, N'498' AS NumericCode, N'Moldavia' AS Name
    UNION ALL SELECT N'UA' AS Alpha2, N'UKR' AS Alpha3, N'804' AS NumericCode, N'Ucraina' AS Name
    UNION ALL SELECT N'BY' AS Alpha2, N'BLR' AS Alpha3, N'112' AS NumericCode, N'Bielorussia' AS Name
    UNION ALL SELECT N'RU' AS Alpha2, N'RUS' AS Alpha3, N'643' AS NumericCode, N'Russia' AS Name
    UNION ALL SELECT N'TR' AS Alpha2, N'TUR' AS Alpha3, N'792' AS NumericCode, N'Turchia' AS Name
    UNION ALL SELECT N'US' AS Alpha2, N'USA' AS Alpha3, N'840' AS NumericCode, N'Stati Uniti' AS Name
    UNION ALL SELECT N'CA' AS Alpha2, N'CAN' AS Alpha3, N'124' AS NumericCode, N'Canada' AS Name
    UNION ALL SELECT N'MX' AS Alpha2, N'MEX' AS Alpha3, N'484' AS NumericCode, N'Messico' AS Name
    UNION ALL SELECT N'BR' AS Alpha2, N'BRA' AS Alpha3, N'076' AS NumericCode, N'Brasile' AS Name
    UNION ALL SELECT N'AR' AS Alpha2, N'ARG' AS Alpha3, N'032' AS NumericCode, N'Argentina' AS Name
    UNION ALL SELECT N'CL' AS Alpha2, N'CHL' AS Alpha3, N'152' AS NumericCode, N'Cile' AS Name
    UNION ALL SELECT N'CO' AS Alpha2, N'COL' AS Alpha3, N'170' AS NumericCode, N'Colombia' AS Name
    UNION ALL SELECT N'PE' AS Alpha2, N'PER' AS Alpha3, N'604' AS NumericCode, N'Peru' AS Name
    UNION ALL SELECT N'CN' AS Alpha2, N'CHN' AS Alpha3, N'156' AS NumericCode, N'Cina' AS Name
    UNION ALL SELECT N'HK' AS Alpha2, N'HKG' AS Alpha3, N'344' AS NumericCode, N'Hong Kong' AS Name
    UNION ALL SELECT N'TW' AS Alpha2, N'TWN' AS Alpha3, N'158' AS NumericCode, N'Taiwan' AS Name
    UNION ALL SELECT N'JP' AS Alpha2, N'JPN' AS Alpha3, N'392' AS NumericCode, N'Giappone' AS Name
    UNION ALL SELECT N'KR' AS Alpha2, N'KOR' AS Alpha3, N'410' AS NumericCode, N'Corea del Sud' AS Name
    UNION ALL SELECT N'IN' AS Alpha2, N'IND' AS Alpha3, N'356' AS NumericCode, N'India' AS Name
    UNION ALL SELECT N'SG' AS Alpha2, N'SGP' AS Alpha3, N'702' AS NumericCode, N'Singapore' AS Name
    UNION ALL SELECT N'TH' AS Alpha2, N'THA' AS Alpha3, N'764' AS NumericCode, N'Thailandia' AS Name
    UNION ALL SELECT N'AU' AS Alpha2, N'AUS' AS Alpha3, N'036' AS NumericCode, N'Australia' AS Name
    UNION ALL SELECT N'NZ' AS Alpha2, N'NZL' AS Alpha3, N'554' AS NumericCode, N'Nuova Zelanda' AS Name
    UNION ALL SELECT N'AE' AS Alpha2, N'ARE' AS Alpha3, N'784' AS NumericCode, N'Emirati Arabi Uniti' AS Name
    UNION ALL SELECT N'SA' AS Alpha2, N'SAU' AS Alpha3, N'682' AS NumericCode, N'Arabia Saudita' AS Name
    UNION ALL SELECT N'QA' AS Alpha2, N'QAT' AS Alpha3, N'634' AS NumericCode, N'Qatar' AS Name
    UNION ALL SELECT N'KW' AS Alpha2, N'KWT' AS Alpha3, N'414' AS NumericCode, N'Kuwait' AS Name
    UNION ALL SELECT N'IL' AS Alpha2, N'ISR' AS Alpha3, N'376' AS NumericCode, N'Israele' AS Name
    UNION ALL SELECT N'EG' AS Alpha2, N'EGY' AS Alpha3, N'818' AS NumericCode, N'Egitto' AS Name
    UNION ALL SELECT N'MA' AS Alpha2, N'MAR' AS Alpha3, N'504' AS NumericCode, N'Marocco' AS Name
    UNION ALL SELECT N'TN' AS Alpha2, N'TUN' AS Alpha3, N'788' AS NumericCode, N'Tunisia' AS Name
    UNION ALL SELECT N'ZA' AS Alpha2, N'ZAF' AS Alpha3, N'710' AS NumericCode, N'Sudafrica' AS Name) v
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_COUNTRYISOCODE] c WHERE c.[Alpha2] = v.Alpha2)
