Your verification code is {{model.code}}.
